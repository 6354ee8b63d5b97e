/*
 * Wraps one file request in a polled state machine. INITIAL sends the request, DOWNLOADING updates
 * it on each poll, and DOWNLOAD_COMPLETE is set only by OnCompleteDownload. The awaitable returned
 * by ToAwaitable calls UpdateDownload on every KeepWaiting check, and each poll reports progress,
 * resends and errors to the listener passed in.
 */
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Models.Network;
using Fenrivia.SmartDownloader.Network;
using Fenrivia.SmartDownloader.Services;

namespace Fenrivia.SmartDownloader.Tasks {
    internal class DownloadTask : TaskBase {
        private enum State {
            INITIAL, DOWNLOADING, DOWNLOAD_COMPLETE
        }
        
        public IDownloadRequest Request { get; }
        public MetafilePatchInfo PatchInfo { get; }
        private State currentState;
        
        public bool IsRecentReceivedBytes { get; private set; }

        /// <summary>
        /// Truncates the request's byte count to int, and gives 0 when there is no request.
        /// </summary>
        private int DownloadBytes {
            get {
                return (int)(Request?.DownloadedBytes ?? 0);
            }
        }
        
        private IDownloadListener listener;

        public bool IsCompleteDownload => currentState > State.DOWNLOADING;

        public int FileNumber { get; }

        private class DownloadAwaitable : AwaitablePromise {
            private readonly DownloadTask task;

            public DownloadAwaitable(DownloadTask task) {
                this.task = task;
            }

            public override bool KeepWaiting => !task.UpdateDownload(this);
        }

        public DownloadTask(IDownloadRequest request, MetafilePatchInfo patchInfo, int fileNumber) {
            PatchInfo = patchInfo;
            Request = request;
            FileNumber = fileNumber;
        }

        /// <summary>
        /// The first poll only sends the request and returns false, so data is first read on the
        /// next poll. On an error the promise receives an exception and the listener is told. A
        /// COMPLETE result sets both IsRecentReceivedBytes and the promise, and returning true ends
        /// the wait.
        /// </summary>
        private bool UpdateDownload(AwaitablePromise promise) {
            switch (currentState) {
                case State.INITIAL:
                    StartDownload();
                    return false;
                case State.DOWNLOADING:
                    var result = Request.Update();
                    IsRecentReceivedBytes = result.Code == DownloadUpdateResultCode.DOWNLOADING_AND_RECEIVED || result.Code == DownloadUpdateResultCode.COMPLETE;
                    listener?.OnProgress(IsRecentReceivedBytes, DownloadBytes);
                    result.InvokeIfError(error => {
                        promise.SetException(new System.ApplicationException(error.Message));
                        listener?.OnError(error.Code, error.Message);
                    });

                    if (result.Code == DownloadUpdateResultCode.DOWNLOADING_AND_RESEND) {
                        listener?.OnResend();
                    }

                    if (result.IsComplete) {
                        promise.SetComplete();
                    }
                    return result.IsComplete;
                default:
                    return false;
            }
        }

        public void StartDownload() {
            currentState = State.DOWNLOADING;
            Request.Send();
        }

        /// <summary>
        /// Resets the state to INITIAL, so a later poll would send the request again.
        /// </summary>
        public void Dispose() {
            Request?.Dispose();
            currentState = State.INITIAL;
        }

        /// <summary>
        /// Adds the file's FileCompSize to the progress total rather than the bytes counted during
        /// the download.
        /// </summary>
        public void OnCompleteDownload() {
            Request.Dispose();
            ProgressService.Instance.AddCurrentDownloadBytes(PatchInfo.FileCompSize);
            CompleteDownload();
        }

        public void OnPaused(bool isPaused) {
            Request?.OnPaused(isPaused);
        }

        private void CompleteDownload() {
            ProgressService.Instance.IncrementDownload();
            currentState = State.DOWNLOAD_COMPLETE;
        }

        /// <summary>
        /// Replaces any earlier listener; each call returns a new awaitable over the same task.
        /// </summary>
        public AwaitablePromise ToAwaitable(IDownloadListener listener) {
            this.listener = listener;
            return new DownloadAwaitable(this);
        }
    }
}
