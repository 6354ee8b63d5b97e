/*
 * Runs unzip work for tasks that DownloadAndUnzipTask has queued, with the concurrency capacity
 * given to the base scheduler. For each task, it starts UnzipAndSaveAsync. When that finishes, it
 * counts the unzip and marks the task AllComplete.
 */
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Services;
using UnityEngine;

namespace Fenrivia.SmartDownloader.Download
{
    internal class UnzipScheduler : ConcurrentSchedulerBase<DownloadAndUnzipTask>
    {
        //----------------------------------------------------------------------
        //  public methods
        //----------------------------------------------------------------------
        internal UnzipScheduler(int taskCapacity) : base(taskCapacity)
        {
        }

        internal override AwaitableFutureBase OnNext(DownloadAndUnzipTask task)
        {
            // A null task yields a null future instead of throwing.
            return task?.UnzipAndSaveAsync();
        }

        internal override void OnComplete(DownloadAndUnzipTask task)
        {
            ProgressService.Instance.IncrementUnzip();
            // After this call, task.IsComplete is true, so DownloadScheduler stops updating the
            // task.
            task.Complete();
        }

        internal override void OnAllComplete()
        {
        }
    }
}
