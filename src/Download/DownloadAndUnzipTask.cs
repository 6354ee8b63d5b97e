/*
 * Tracks one archive from download through unzip, driven by repeated calls to Update. The
 * constructor creates the request, aimed at a ".zip" file in the target directory. In the Initial
 * state, Update starts the download. In the Downloading state, each call reports bytes and polls
 * the request. When the download finishes, the task queues itself on the UnzipScheduler, records
 * progress, moves to Unzipping and calls onNext. The scheduler then runs UnzipAndSaveAsync and
 * calls Complete, which sets AllComplete. Dispose cancels any running extraction and returns the
 * state to Initial.
 */
using System;
using System.IO;
using Fenrivia.SmartDownloader.Compress.Zip;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Network;
using Fenrivia.SmartDownloader.Services;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Download
{
    internal class DownloadAndUnzipTask : IDisposable
    {
        //----------------------------------------------------------------------
        //  enums
        //----------------------------------------------------------------------
        private enum State
        {
            Initial,
            Downloading,
            Unzipping,
            AllComplete
        }

        //----------------------------------------------------------------------
        //  private fields
        //----------------------------------------------------------------------
        private readonly string _targetDirectoryPath;
        private readonly UnzipScheduler _unzipScheduler;
        private readonly IDownloadRequest _request;

        private State _currentState;
        /// <summary>
        /// A new token is made for each unzip; Dispose cancels it so a running extraction can stop.
        /// </summary>
        private ZipFile.CancellationToken _unzipCancellationToken;

        private int DownloadBytes
        {
            get
            {
                // A null request gives 0, and a negative progress is clamped to 0. For example,
                // progress 0.25 with FileCompSize 4000 gives 1000 after truncation to int.
                var progress = _request?.Progress ?? 0;
                progress = progress < 0 ? 0 : progress;

                return (int) (progress * PatchInfo.FileCompSize);
            }
        }

        //----------------------------------------------------------------------
        //  internal properties
        //----------------------------------------------------------------------
        internal int FileNumber { get; }
        internal MetafilePatchInfo PatchInfo { get; }

        internal bool IsCompleteDownload => _currentState > State.Downloading;
        internal bool IsComplete => _currentState == State.AllComplete;

        //----------------------------------------------------------------------
        //  public methods
        //----------------------------------------------------------------------
        internal DownloadAndUnzipTask(int fileNumber, string url, string targetDirectoryPath,
            MetafilePatchInfo patchInfo, UnzipScheduler unzipScheduler)
        {
            PatchInfo = patchInfo;
            FileNumber = fileNumber;
            _targetDirectoryPath = targetDirectoryPath;
            _unzipScheduler = unzipScheduler;

            // The request is built here, not in StartDownload, so its path and URL are fixed for
            // the task's lifetime.
            _request = DownloadRequestFactory.Create(url,
                Path.Combine(_targetDirectoryPath, PatchInfo.FileName.FileNameWithExtension("zip")));
        }

        internal void StartDownload()
        {
            _currentState = State.Downloading;
            // Any existing file for this entry is removed from the target directory before the
            // request is sent.
            FileUtil.DeleteFileIfExists(_targetDirectoryPath, PatchInfo.FileName);
            _request.Send();
        }

        internal void StopDownload()
        {
            Dispose();
        }

        public void Dispose()
        {
            _request?.Dispose();
            _unzipCancellationToken?.Cancel();
            // Returning to Initial means a later Update call goes through StartDownload again.
            _currentState = State.Initial;
        }

        internal AwaitableFutureBase UnzipAndSaveAsync()
        {
            // The path is read before the request is disposed, so the downloaded archive can still
            // be opened afterwards.
            var path = _request.Path;
            _request?.Dispose();
            _unzipCancellationToken = new ZipFile.CancellationToken();

            return Executor.ExecuteAsync(unzipPromise =>
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open))
                    {
                        using (var zip = ZipFile.Read(stream))
                        {
                            zip.ExtractToDirectory(_targetDirectoryPath, _unzipCancellationToken);
                        }
                    }

                    // The archive is deleted only after a full extraction. If an exception occurs,
                    // this line is skipped and the zip stays on disk.
                    FileUtil.DeleteFileIfExists(path);
                    unzipPromise?.SetComplete();
                }
                catch (Exception e)
                {
                    Dispatcher.Instance.LogError(
                        $"Raise exception when unzip a [{PatchInfo.FileName}] file : {e}");

                    // The promise receives the exception, so whoever awaits the future sees the
                    // failure rather than a completion.
                    unzipPromise?.SetException(e);
                }
            });
        }

        internal void Update(Action<int> onProgressDownloadBytes, Action onNext, Action<ResultCode, string> onError)
        {
            switch (_currentState)
            {
                // Starting the download reports no progress. Bytes are first reported on the next
                // call. Unzipping and AllComplete fall through and do nothing.
                case State.Initial:
                    StartDownload();
                    break;
                case State.Downloading:
                    onProgressDownloadBytes?.Invoke(DownloadBytes);

                    _request.Update(() =>
                    {
                        // In the completion callback, the order is: queue for unzip, add the full
                        // compressed size to the byte total, count the download and switch to
                        // Unzipping, then call onNext so the caller can move on.
                        var fileSize = PatchInfo.FileCompSize;

                        _unzipScheduler.Enqueue(this);
                        ProgressService.Instance.AddCurrentDownloadBytes(fileSize);
                        CompleteDownload();

                        onNext?.Invoke();
                    }, onError);
                    break;
            }
        }

        internal void OnPaused(bool isPaused)
        {
            _request?.OnPaused(isPaused);
        }

        private void CompleteDownload()
        {
            ProgressService.Instance.IncrementDownload();
            _currentState = State.Unzipping;
        }

        internal void Complete()
        {
            _currentState = State.AllComplete;
        }
    }
}
