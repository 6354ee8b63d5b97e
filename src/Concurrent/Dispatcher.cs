/*
 * Runs queued actions on the Unity main thread: any thread can enqueue an action, and Update on a
 * hidden, scene-persistent game object drains at most TASK_PER_FRAME of them each frame. It also
 * forwards Unity's pause message to subscribers such as the scheduler, and it routes log calls
 * through the same queue.
 */
using System;
using UnityEngine;

namespace Fenrivia.SmartDownloader.Concurrent
{
    /// <summary>
    /// Callback 으로 들어온 thread 를 main thread 로 변경하는 클래스.
    /// </summary>
    internal class Dispatcher : MonoBehaviour, IDisposable
    {
        private const int TASK_PER_FRAME = 16;

        private ConcurrentQueue<Action> queue;

        private static Dispatcher instance;

        public event Action<bool> OnApplicationPaused;

        public static Dispatcher Instance
        {
            get
            {
                // The first access creates the game object; after Dispose clears the field, the
                // next access builds a fresh one.
                if (instance == null)
                {
                    var go = new GameObject("SmartDlDispatcher");
                    instance = go.AddComponent<Dispatcher>();
                    instance.queue = new ConcurrentQueue<Action>();

                    go.hideFlags = HideFlags.HideInHierarchy;
                    DontDestroyOnLoad(go);
                }

                return instance;
            }
        }

        private void Update()
        {
            if (queue.Count > 0)
            {
                // Example: 40 queued actions run as 16, 16 and 8 over three frames.
                for (int i = 0; i < TASK_PER_FRAME; ++i)
                {
                    Action job;
                    if (!queue.TryDequeue(out job))
                    {
                        break;
                    }

                    if (job != null)
                    {
                        job();
                    }
                }
            }
        }

        public void Enqueue(Action job)
        {
            this.queue.Enqueue(job);
        }

        public void Log(string log)
        {
            Log(log, SmartDlLogger.Debug);
        }

        public void LogError(string log)
        {
            Log(log, SmartDlLogger.Error);
        }

        private void Log(string log, Action<string> logger)
        {
            // The logger call is deferred so that it runs on the main thread during a later
            // Update, not on the calling thread.
            queue.Enqueue(() => { if (logger != null) { logger(log); } });
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            SmartDlLogger.Developer(() => { return string.Format("OnApplicationPause[{0}]", pauseStatus); });
            if (OnApplicationPaused != null)
            {
                OnApplicationPaused(pauseStatus);
            }
        }

        public void Dispose()
        {
            if (instance != null)
            {
                var gameObject = instance.gameObject;
                instance = null;
                Destroy(gameObject);
            }
        }
    }
}
