/*
 * Batches log entries and sends them in the background. Static helpers build a LogObject with a
 * "[level][tag] body" text and queue it on a lazily created, hidden singleton that persists across
 * scenes. Once StartCoroutine has been called, a loop wakes every 1.5 seconds of real time and
 * hands up to ten queued entries at a time to a LogNCrashSender built from the config. Entries
 * queued before the loop starts wait in the queue until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenrivia.SmartDownloader.Models.LogNCrash;
using Fenrivia.SmartDownloader.Network;
using UnityEngine;
using Fenrivia.SmartDownloader.DeviceInfo;

namespace Fenrivia.SmartDownloader
{
    internal class SmartDlLogSender : MonoBehaviour
    {
        /// <summary>
        /// Largest batch taken from the queue per wake-up; e.g. 25 queued entries go out as 10, 10
        /// and 5 over three wake-ups.
        /// </summary>
        private const int LOG_PER_INTERVAL_SECONDS = 10;
        private const float INTERVAL_SECONDS = 1.5f;

        private static SmartDlLogSender instance;

        private readonly Queue<LogObject> logObjectQueue = new Queue<LogObject>();
        private bool isStartSend;

        public static SmartDlLogSender Instance
        {
            get
            {
                if (instance == null)
                {
                    var gameObject = new GameObject("SmartDlLogSender");
                    instance = gameObject.AddComponent<SmartDlLogSender>();
                    // Hidden from the hierarchy and kept across scene loads, so loading a scene
                    // does not destroy the sender or stop its loop.
                    gameObject.hideFlags = HideFlags.HideInHierarchy;
                    GameObject.DontDestroyOnLoad(gameObject);
                }

                return instance;
            }
        }

        /// <summary>
        /// Guarded by isStartSend, so repeated calls start only one loop and configs passed to
        /// later calls are ignored.
        /// </summary>
        public void StartCoroutine(IDeviceInfoCollector collector, DownloadConfig config)
        {
            if (isStartSend)
            {
                return;
            }

            StartCoroutine(SendLogsInternal(new LogNCrashSender(config.LogNCrashDebugAppkey, collector, config.LogNCrashUrl)));

            isStartSend = true;
        }

        public void Enqueue(LogObject logObject)
        {
            this.logObjectQueue.Enqueue(logObject);
        }
        
        /// <summary>
        /// Never ends; WaitForSecondsRealtime makes the pause independent of Time.timeScale.
        /// </summary>
        private IEnumerator SendLogsInternal(LogNCrashSender sender)
        {
            while (true)
            {
                if (logObjectQueue.Count > 0)
                {
                    var logObjectsToSend = new List<LogObject>();
                    for (var i = 0; i < LOG_PER_INTERVAL_SECONDS; i++)
                    {
                        if (logObjectQueue.Count <= 0)
                        {
                            break;
                        }

                        var logObject = logObjectQueue.Dequeue();
                        logObjectsToSend.Add(logObject);
                    }

                    sender.SendBulkAsync(this, logObjectsToSend);
                    
                    SmartDlLogger.Trace(()=>
                        $"SendLogs:Send[{logObjectsToSend.Count}] Remain[{logObjectQueue.Count}]");
                }

                yield return new WaitForSecondsRealtime(INTERVAL_SECONDS);
            }
        }
        
        public static void EnqueueDebug(string tag, string body, IDictionary<string, string> customFields = null)
        {
            EnqueueLog(LogNCrashLogLevel.DEBUG, tag, body, customFields);
        }

        /// <summary>
        /// When an exception is given, its ToString is stored under "txtException"; a dictionary
        /// passed by the caller gets that entry added to it, and Add throws if the key is already
        /// there.
        /// </summary>
        public static void EnqueueErrorLog(string tag, string body, Exception exception = null, IDictionary<string, string> customFields = null)
        {
            if (exception != null)
            {
                if (customFields == null)
                {
                    customFields = new Dictionary<string, string>();
                }
                customFields.Add("txtException", exception.ToString());
            }
            EnqueueLog(LogNCrashLogLevel.ERROR, tag, body, customFields);
        }

        private static void EnqueueLog(LogNCrashLogLevel level, string tag, string body, IDictionary<string, string> customFields = null)
        {
            var logObject = new LogObject(LogNCrashLogType.LOG)
            {
                Body = $"[{level}][{tag}] {body}",
                Level = level
            };
            
            if (customFields != null)
            {
                foreach(var keyvalue in customFields)
                {
                    // Null values are replaced with "(null)", and a key already set on the
                    // LogObject is overwritten.
                    logObject.CustomFields[keyvalue.Key] = keyvalue.Value ?? "(null)";
                }
            }
            
            Instance.Enqueue(logObject);
        }
    }
}
