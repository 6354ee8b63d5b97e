/*
 * Drives the parallel download of files by overriding the hooks of ConcurrentSchedulerBase for
 * DownloadTask. OnNext wraps each task in an awaitable with a DownloadListener bound to the thread
 * index, and that listener routes progress, resends and errors back into this scheduler and into
 * the ProgressService entry for the same thread. A finished task is handed to the DownloadService
 * to pull the next file for that thread. The result callback fires either with failure from the
 * first reported error or with success from OnAllComplete, and the scheduler disposes itself right
 * after.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.Network;
using Fenrivia.SmartDownloader.Services;

namespace Fenrivia.SmartDownloader.Tasks {
    internal class DownloadScheduler : ConcurrentSchedulerBase<DownloadTask> {
        private static readonly string TAG = "DownloadScheduler";
        
        private readonly DownloadService _service;
        
        private readonly System.Action<DownloadResult> _callback;

        /// <summary>
        /// One listener is created per OnNext call; threadIndex selects which ProgressService file
        /// entry and which current download of the service each callback touches.
        /// </summary>
        private class DownloadListener : IDownloadListener {
            private readonly DownloadScheduler scheduler;
            private readonly int threadIndex;

            public DownloadListener(DownloadScheduler scheduler, int threadIndex) {
                this.scheduler = scheduler;
                this.threadIndex = threadIndex;
            }

            public void OnProgress(bool isReceiveBytes, int downloadBytes) {
                scheduler.OnProgressDownloadBytes(threadIndex, downloadBytes);
            }

            public void OnResend() {
                var downFileInfo = ProgressService.Instance.GetFileDownInfo(threadIndex);
                downFileInfo.IncrementResendCount();
                SmartDlLogger.Trace(()=>$"OnResend : {downFileInfo}");
            }

            public void OnError(ResultCode code, string message) {
                scheduler.OnErrorDownload(threadIndex, code, message);
            }
        }

        public DownloadScheduler(int totalWillDownloadCount, DownloadService service, System.Action<DownloadResult> callback) : base(totalWillDownloadCount) {
            _service = service;
            _callback = callback;
        }

        public override void OnApplicationPause(bool isPaused) {
            for (int i = 0; i < _service.ThreadCount; i++) {
                var downTask = _service.PeekCurrentDownload(i);
                if (downTask != null && !downTask.IsCompleteDownload) {
                    downTask.OnPaused(isPaused);
                }
            }
        }

        /// <summary>
        /// Zero or negative counts are ignored. SetDownloadedBytesIfHigher keeps the larger value,
        /// and RawCurrentDownloadSize is read from the request itself, becoming 0 when the thread
        /// has no task or no request.
        /// </summary>
        private void OnProgressDownloadBytes(int threadIndex, long bytes) {
            if (bytes > 0) {
                var downFileInfo = ProgressService.Instance.GetFileDownInfo(threadIndex);
                downFileInfo.SetDownloadedBytesIfHigher(bytes);

                
                var downTask = _service.PeekCurrentDownload(threadIndex);
                downFileInfo.RawCurrentDownloadSize = downTask?.Request?.DownloadedBytes ?? 0;
            }
        }

        private void OnErrorDownload(int threadIndex, ResultCode resultCode, string error) {
            StatisticsService.Instance.SetElapsedTime(ProgressService.Instance.ElapsedTimeFromStart);
            // The fail record and the logged values are captured before StopDownload is called, so
            // they describe the threads as they were when the error arrived.
            var failInfo = new DownloadFailFileInfo(resultCode, System.DateTime.Now, ProgressService.Instance.FileDownInfoMap[threadIndex]);
            StatisticsService.Instance.SetFailInfo(failInfo);
            
            SmartDlLogSender.EnqueueErrorLog(TAG, "Fail to download files", null, new Dictionary<string, string> {
                {"elapsedTime", ProgressService.Instance.ElapsedTimeFromStart.ToString()}, 
                {"totalPercent", $"{ProgressService.Instance.TotalDownloadPercent:F2}"}, 
                {"remainDownloadCount", _service.RemainTaskCount.ToString()}, 
                {"completeDownloadCount", _service.CompleteTaskCount.ToString()}, 
                {"currentThreadStatus", ToStringForThreadStatus()}, 
                {"failThreadIndex", threadIndex.ToString()}, 
                {"resultCode", ((int)resultCode).ToString() }, 
                {"errorMessage", error}
            });
            
            _service.StopDownload();
            _callback?.Invoke(new DownloadResult(resultCode, false, ResultMessage.DownloadNetworkError(error)));
            
            Dispose();
        }

        /// <summary>
        /// Writes one line per thread that currently has a task. For example, a task with no
        /// request gives [Thread:1][Name:a.bin][DownloadBytes:-1].
        /// </summary>
        private string ToStringForThreadStatus() {
            var sb = new StringBuilder();
            for (var i = 0; i < _service.ThreadCount; i++) {
                var downTask = _service.PeekCurrentDownload(i);
                if (downTask != null) {
                    sb.AppendLine($"[Thread:{i}][Name:{downTask.PatchInfo.FileName}][DownloadBytes:{downTask?.Request?.DownloadedBytes ?? -1}]");
                }
            }
            return sb.ToString();
        }

        public override AwaitableBase OnNext(int threadIndex, DownloadTask task) {
            return task.ToAwaitable(new DownloadListener(this, threadIndex));
        }

        /// <summary>
        /// The task is finalized first, with its request disposed and its size added to progress,
        /// and then the service moves that thread to its next file.
        /// </summary>
        public override void OnComplete(int threadIndex, DownloadTask task) {
            task.OnCompleteDownload();
            _service.MoveNextDownload(threadIndex);
        }

        /// <summary>
        /// If at least one current task received bytes on its latest update, the timeout of every
        /// unfinished TimeoutRequestBase is cleared. Slow threads are therefore not timed out while
        /// the download as a whole is still receiving data.
        /// </summary>
        public override void OnUpdate(IList<DownloadTask> currentTasks) {
            if (currentTasks.Any(t => t.IsRecentReceivedBytes)) {
                foreach (var req in currentTasks.Select(t => t.Request).Where(req => req is TimeoutRequestBase).Cast<TimeoutRequestBase>().Where(r => !r.IsDone)) {
                    req.ClearTimeoutForce();
                }
            }
        }

        public override void OnAllComplete() {
            ProgressService.Instance.Complete();
            StatisticsService.Instance.SetDownloadSpeed(ProgressService.Instance.TotalDownloadSpeed);
            StatisticsService.Instance.SetElapsedTime(ProgressService.Instance.ElapsedTimeFromStart);

            _callback?.Invoke(new DownloadResult(ResultCode.SUCCESS, true, ResultMessage.SUCCESS));

            Dispose();
        }
    }
}
