/*
 * Runs one download session over a metafile's patch list. Every file becomes a DownloadTask that
 * is held both in a local queue and in a DownloadScheduler, and a fixed number of thread slots
 * each hold the task currently downloading. StartDownload must run first, because it creates the
 * slot array, queues and scheduler that every other member uses. MoveNextDownload, called per
 * slot, moves the finished task into the completed queue and pulls the next one, while the
 * scheduler is given IsAllComplete to decide when the session ends. A scheduler error, or a call
 * to StopDownload, cancels the scheduler and disposes the tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Models.Network;
using Fenrivia.SmartDownloader.Network;
using Fenrivia.SmartDownloader.Tasks;
using Fenrivia.SmartDownloader.Util;
using ConstantResultMessage = Fenrivia.SmartDownloader.Constant.ResultMessage;

namespace Fenrivia.SmartDownloader.Services
{
    internal class DownloadService
    {
        /// <summary>
        /// Single shared instance; each StartDownload replaces the callback, slots, queues and
        /// scheduler of the previous session.
        /// </summary>
        public static DownloadService Instance { get; } = new DownloadService();
        public int ThreadCount { get; private set; }

        public int RemainTaskCount => taskQueue?.Count ?? 0;
        public int CompleteTaskCount => completeQueue?.Count ?? 0;

        private Action<DownloadResult> callback;

        private DownloadTask[] currentDownloads;
        private Queue<DownloadTask> taskQueue;
        private Queue<DownloadTask> completeQueue;
        private DownloadScheduler scheduler;

        private static readonly string TAG = typeof(DownloadService).Name;

        private DownloadService()
        {
        }

        public void StartDownload(CdnUrl cdnUrl, string downPath, DownloadConfig config, MetafileResponse response, Action<DownloadResult> callback)
        {
            this.callback = callback;
            var patchFileCount = response.PatchInfoList.Count;

            var threadCount = ThreadCountSelector.Instance.GetPlatformThreadCount(config.FixedDownloadThreadCount);
            // The slot count is the platform count capped by the number of files; for example, 4
            // platform threads with 2 patch files gives 2 slots.
            ThreadCount = patchFileCount >= threadCount ? threadCount : patchFileCount;
            currentDownloads = new DownloadTask[ThreadCount];
            taskQueue = new Queue<DownloadTask>();
            completeQueue = new Queue<DownloadTask>();
            // The scheduler's final result first saves the local metafile through ProgressService,
            // then reaches the caller.
            scheduler = new DownloadScheduler(response.PatchInfoList.Count, this, result =>
            {
                ProgressService.Instance.SaveLocalMetafile();
                callback?.Invoke(result);
            });

            // On failure the callback has already received the error inside TryEnqueueAllTasks, so
            // nothing is started.
            if (!TryEnqueueAllTasks(cdnUrl, downPath, config.RetryDownloadCountPerFile, response, callback))
            {
                return;
            }

            // Fills each slot with its first task; when there are fewer files than platform
            // threads, the extra indices find the queue empty and return in MoveNextDownload
            // before touching the slot array.
            Enumerable.Range(0, threadCount)
                .ForEachIfNotNull(MoveNextDownload);

            scheduler.StartCoroutine(
                threadCount,
                IsAllComplete,
                (task, e) =>
                {
                    StopDownload();
                });

            SmartDlLogger.Trace(() => $"DownloadThreadCount : {threadCount}");
        }

        private void ClearQueues()
        {
            completeQueue?.Clear();
            taskQueue?.Clear();
        }

        /// <summary>
        /// Builds every task before anything downloads; the first path or directory error reports
        /// ERROR_FILE_INITIALIZE through the callback and returns false, leaving the tasks enqueued
        /// so far in both queues.
        /// </summary>
        private bool TryEnqueueAllTasks(CdnUrl cdnUrl, string targetPath, int retryDownloadCount, MetafileResponse response, Action<DownloadResult> callback)
        {
            var patchFiles = response.PatchInfoList;

            for (var i = 0; i < patchFiles.Count; i++)
            {
                var patchFile = patchFiles[i];

                var downloadUrl = new DownloadUrl(
                    cdnUrl,
                    response.ProjectName,
                    patchFile.RootPath,
                    patchFile.FileName);

                var directoryPath = PathUtil.ToTargetDirectory(
                    targetPath,
                    response.ProjectName,
                    patchFile.RootPath);

                var destPath = Path.Combine(directoryPath, patchFile.FileName);
                // Rejects patch entries whose root path or file name resolve outside the target
                // folder, for example a root path starting with "..".
                if (!IsInsideDirectory(targetPath, destPath))
                {
                    var pathException = new IOException("Path is outside the download folder: " + destPath);
                    SmartDlLogSender.EnqueueErrorLog(TAG, "Invalid patch file path", pathException, new Dictionary<string, string>() { { "path", destPath } });
                    callback?.Invoke(new DownloadResult(ResultCode.ERROR_FILE_INITIALIZE, false, ConstantResultMessage.FileError(pathException)));
                    return false;
                }

                if (!TryCreateDirectoryIfNotExists(directoryPath, callback))
                {
                    return false;
                }

                // Deletes any earlier file at the destination before its task is created.
                FileUtil.DeleteFileIfExists(directoryPath, patchFile.FileName);

                var task = new DownloadTask(new UWRequest(downloadUrl, destPath, retryDownloadCount), patchFile, i);
                // Marks this patch file complete in the progress record once its task finishes.
                task.OnComplete += () =>
                {
                    ProgressService.Instance.CompleteTaskInfo(patchFile);
                };

                taskQueue.Enqueue(task);
                scheduler.Enqueue(task);
            }

            return true;
        }

        /// <summary>
        /// Appending a separator to the base makes the prefix test match whole folder names: base
        /// /dl accepts /dl/a.bin but not /dl2/a.bin. An empty base means the current directory, and
        /// any path error counts as outside.
        /// </summary>
        private static bool IsInsideDirectory(string basePath, string path)
        {
            try
            {
                var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseFull, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool TryCreateDirectoryIfNotExists(string path, Action<DownloadResult> callback)
        {
            var createFolderException = FileUtil.CreateDirectoryIfNotExists(path);
            if (createFolderException == null)
            {
                return true;
            }

            SmartDlLogSender.EnqueueErrorLog(TAG, "Fail to create directory", createFolderException, new Dictionary<string, string>() { { "path", path } });
            callback?.Invoke(new DownloadResult(ResultCode.ERROR_FILE_INITIALIZE, false, ConstantResultMessage.FileError(createFolderException)));

            return false;
        }

        /// <summary>
        /// Cancels the scheduler, disposes the task in every slot and in both queues, then empties
        /// the queues; the slot array keeps its disposed tasks.
        /// </summary>
        public void StopDownload()
        {
            scheduler?.Cancel();

            currentDownloads.ForEachIfNotNull(task => task.Dispose());
            completeQueue.ForEachIfNotNull(task => task.Dispose());
            taskQueue.ForEachIfNotNull(task => task.Dispose());
            ClearQueues();
        }

        /// <summary>
        /// Does nothing once the queue is empty, so the last task in a slot stays there rather than
        /// moving to the completed queue.
        /// </summary>
        public void MoveNextDownload(int threadIndex)
        {
            if (taskQueue.Count <= 0)
            {
                return;
            }

            if (currentDownloads[threadIndex] != null)
            {
                completeQueue.Enqueue(currentDownloads[threadIndex]);
            }

            currentDownloads[threadIndex] = taskQueue.Dequeue();

            var task = currentDownloads[threadIndex];
            // Publishes to ProgressService which file this slot is now downloading.
            ProgressService.Instance.SetFileDownInfo(threadIndex, new DownloadFileInfo(threadIndex, task));
        }

        public DownloadTask PeekCurrentDownload(int threadIndex)
        {
            return currentDownloads[threadIndex];
        }

        /// <summary>
        /// True only when every slot holds a finished task, every completed-queue task is finished
        /// and nothing is waiting; an empty slot makes it false, while zero patch files leave all
        /// collections empty and give true.
        /// </summary>
        public bool IsAllComplete()
        {
            return currentDownloads.All(task => task != null && task.IsCompleteDownload) &&
                   completeQueue.All(task => task != null && task.IsCompleteDownload) && taskQueue.Count <= 0;
        }
    }
}
