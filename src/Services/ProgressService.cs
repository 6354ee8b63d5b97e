/*
 * Process-wide progress tracker for a download run: byte totals, per-thread file progress,
 * completion and retry counters, and batched updates to the local metafile. Downloaded bytes come
 * from two sources: bytes of finished files added through AddCurrentDownloadBytes, and live
 * DownloadFileInfo entries keyed by thread index. CalculateDownloadBytes folds both into
 * CurrentDownloadedBytes, which the percent and speed properties read. LoadLocalMetafile must come
 * before CompleteTaskInfo, whose queued entries SaveLocalMetafile writes on the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Services
{
    internal class ProgressService
    {

        private double currentDownloadBytes = 0;

        /// <summary>
        /// Sum of the bytes credited by AddCurrentDownloadBytes; CalculateDownloadBytes adds
        /// in-progress files on top of it.
        /// </summary>
        private long currentCompletedDownloadBytes = 0;

        private int startTimeMs = 0;

        private LocalParsedData localMetafileData = null;
        
        // Progress saving troughput optimization
        private Queue<MetafilePatchInfo> completedTaskInfoQueue;

        public string TransactionId { get; private set; }

        public Dictionary<int, DownloadFileInfo> FileDownInfoMap { get; private set; }

        public bool IsCompleted { get; private set; }

        public int ThreadCount { get; set; }

        /// <summary>
        /// Int subtraction of TickCount values stays correct across the counter's wrap, as long as
        /// the run lasts under about 24.9 days.
        /// </summary>
        public int ElapsedTimeFromStart => Environment.TickCount - startTimeMs;

        public int CompletedFileCount { get; private set; }

        public int CompletedUnzipCount { get; private set; }

        public int TotalRetryCount { get; private set; }

        public int TotalReadTimeoutRetryCount { get; private set; }

        public int TotalConnectTimeoutRetryCount { get; private set; }

        public int TotalNotTimeoutRetryCount { get; private set; }

        public int TotalWillDownloadFileCount { get; set; }

        public long TotalWillDownloadBytes { get; set; }

        public double CurrentDownloadedBytes => currentDownloadBytes;

        public float TotalDownloadPercent
        {
            get
            {
                if (IsCompleted)
                {
                    return 100;
                }
                // Example: 25,000,000 of 100,000,000 bytes gives 25. A zero total gives 0, and
                // Complete forces 100.
                return TotalWillDownloadBytes > 0 ? (float)(CurrentDownloadedBytes / TotalWillDownloadBytes * 100) : 0;
            }
        }

        public float TotalDownloadSpeed
        {
            get
            {
                float elapsedSecTime = ElapsedTimeFromStart / 1000F;
                // Bytes per second since the last Initialize; e.g. 3,000,000 bytes after 1500 ms
                // gives 2,000,000.
                return elapsedSecTime > 0 ? (float)(CurrentDownloadedBytes / elapsedSecTime) : 0;
            }
        }

        private ProgressService()
        {
            Initialize();
            // The constructor runs when Instance is first initialized, so that first use also
            // touches Dispatcher.Instance.
            Dispatcher.Instance.Enqueue(CalculateDownloadBytes);
        }

        /// <summary>
        /// Resets the counters, the start time and the thread map, and issues a new TransactionId
        /// from the MD5 of a fresh GUID string. The local metafile record and its queue are left as
        /// they are.
        /// </summary>
        public void Initialize()
        {
            startTimeMs = Environment.TickCount;
            currentCompletedDownloadBytes = 0;
            currentDownloadBytes = 0;

            CompletedFileCount = 0;
            CompletedUnzipCount = 0;
            IsCompleted = false;
            FileDownInfoMap = new Dictionary<int, DownloadFileInfo>();
            TotalWillDownloadFileCount = 0;
            ThreadCount = 0;
            TotalWillDownloadBytes = 0;

            TotalRetryCount = 0;
            TotalConnectTimeoutRetryCount = 0;
            TotalReadTimeoutRetryCount = 0;
            TotalNotTimeoutRetryCount = 0;

            TransactionId = HashUtil.CalculateMd5(Guid.NewGuid().ToString());
        }

        public static ProgressService Instance { get; } = new ProgressService();

        public void CalculateDownloadBytes()
        {
            if (FileDownInfoMap.Count == 0)
            {
                return;
            }

            // Because of potential error.
            long calculateDownloadedBytes = FileDownInfoMap.Select(kv => kv.Value).Where(info => !info.IsCompleteDownload).Aggregate<DownloadFileInfo, long>(currentCompletedDownloadBytes, (current, info) => current + info.DownloadedBytes);

            // For debugging
            if (currentDownloadBytes > calculateDownloadedBytes)
            {
                SmartDlLogger.Trace(() => string.Format("Wrong downloaded bytes!!! prev[{0}] curr[{1}] calculate[{2}]", currentDownloadBytes, currentCompletedDownloadBytes, calculateDownloadedBytes));
            }

            // The new value is stored even when it is lower than before, so the reported progress
            // can step back.
            currentDownloadBytes = calculateDownloadedBytes;
        }

        public DownloadFileInfo GetFileDownInfo(int threadIndex)
        {
            // Throws KeyNotFoundException for a thread index that was never set.
            return FileDownInfoMap[threadIndex];
        }

        public void SetFileDownInfo(int threadIndex, DownloadFileInfo fileDownInfo)
        {
            if (!FileDownInfoMap.ContainsKey(threadIndex))
            {
                FileDownInfoMap.Add(threadIndex, fileDownInfo);
            }
            else
            {
                FileDownInfoMap[threadIndex] = fileDownInfo;
            }
        }

        public void AddCurrentDownloadBytes(long bytes)
        {
            // Zero and negative amounts are ignored.
            if (bytes > 0)
            {
                currentCompletedDownloadBytes += bytes;
            }
        }

        public void IncrementRetryCount(ResultCode resultCode)
        {
            switch (resultCode)
            {
                case ResultCode.ERROR_SOCKET_TIMEOUT:
                    TotalReadTimeoutRetryCount++;
                    break;
                case ResultCode.ERROR_SOCKET_CONNECT_TIMEOUT:
                    TotalConnectTimeoutRetryCount++;
                    break;
                default:
                    TotalNotTimeoutRetryCount++;
                    break;
            }

            // Every call increments exactly one category and the total, so the total equals the
            // sum of the three categories.
            TotalRetryCount++;
        }
        
        public void IncrementDownload()
        {
            CompletedFileCount++;
        }

        public void IncrementUnzip()
        {
            CompletedUnzipCount++;
        }

        public void Complete()
        {
            IsCompleted = true;
        }

        public void LoadLocalMetafile(LocalParsedData data)
        {
            localMetafileData = data;
            // Starts a fresh queue, dropping any completions not yet saved.
            completedTaskInfoQueue = new Queue<MetafilePatchInfo>();
        }

        public void CompleteTaskInfo(MetafilePatchInfo info)
        {
            if (localMetafileData == null)
            {
                return;
            }

            completedTaskInfoQueue.Enqueue(info);

            // Only the first item in an empty queue schedules a save. Items added before that save
            // runs are written by the same SaveLocalMetafile call, so three quick completions give
            // one save.
            if (completedTaskInfoQueue.Count == 1)
            {
                Dispatcher.Instance.Enqueue(() =>
                {
                    SaveLocalMetafile();
                });
            }
        }

        public void SaveLocalMetafile()
        {
            if (completedTaskInfoQueue == null)
            {
                return;
            }

            while (completedTaskInfoQueue.Count > 0)
            {
                MetafilePatchInfo info = completedTaskInfoQueue.Dequeue();
                if (info != null)
                {
                    string key = info.RootPath + "/" + info.FileName;
                    if (localMetafileData.FileList.ContainsKey(key))
                    {
                        // An existing entry for the same key is replaced with the newer info.
                        localMetafileData.FileList[key] = info;
                    }
                    else
                    {
                        localMetafileData.FileList.Add(key, info);
                    }
                }
            }

            // The record is written even when the queue was already empty.
            LocalMetafileParser.Save(localMetafileData);
        }
    }
}
