/*
 * Ties one file's download to the unzip of that file. When the download finishes, its unzip task
 * is queued on the shared scheduler. When the unzip finishes, the patch info is reported to the
 * progress service. Pause is passed only to the download, while disposal disposes the download and
 * cancels the unzip.
 */
using System;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Services;

namespace Fenrivia.SmartDownloader.Tasks
{
    internal class DownloadAndUnzipTask : IDisposable
    {
        internal int                    FileNumber       { get; }
        internal MetafilePatchInfo      PatchInfo        { get; }
        internal bool                   IsCompleteDownload => DownloadTask.IsCompleteDownload;
        /// <summary>
        /// The pair counts as done only once both steps have finished, and a missing unzip task
        /// reads as not done.
        /// </summary>
        internal bool                   IsComplete => DownloadTask.IsCompleteDownload && (_unzipTask?.IsComplete ?? false);
        internal DownloadTask          DownloadTask { get; }

        private readonly UnzipTask _unzipTask;

        internal DownloadAndUnzipTask(int fileNumber,
                                      DownloadTask      downloadTask,
                                      UnzipTask         unzipTask,
                                      UnzipScheduler    unzipScheduler,
                                      MetafilePatchInfo patchInfo)
        {
            PatchInfo        = patchInfo;
            FileNumber       = fileNumber;
            _unzipTask       = unzipTask;
            DownloadTask     = downloadTask;
            // The unzip never starts here. It runs only after the scheduler takes it from the
            // queue that this download-complete handler feeds.
            DownloadTask.OnComplete += () => unzipScheduler.Enqueue(_unzipTask);
            _unzipTask.OnComplete   += () => ProgressService.Instance.CompleteTaskInfo(PatchInfo);
        }

        public void Dispose()
        {
            DownloadTask?.Dispose();
            // This only signals an extraction that has already started, because the token is
            // created when a run begins.
            _unzipTask?.Cancel();
        }

        internal void OnPaused(bool isPaused)
        {
            DownloadTask?.OnPaused(isPaused);
        }
    }
}
