/*
 * Runs queued unzip tasks on the base scheduler, sized by the given capacity, and counts each
 * finished extraction in the progress service.
 */
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Services;

namespace Fenrivia.SmartDownloader.Tasks
{
    internal class UnzipScheduler : ConcurrentSchedulerBase<UnzipTask>
    {
        internal UnzipScheduler(int taskCapacity) : base(taskCapacity)
        {
        }

        public override AwaitableBase OnNext(int threadIndex, UnzipTask task)
        {
            return task?.UnzipAndSaveAsync();
        }

        //해제완료
        public override void OnComplete(int threadIndex, UnzipTask task)
        {
            // Neither threadIndex nor task is used here; each completion just advances the unzip
            // counter.
            ProgressService.Instance.IncrementUnzip();
        }

        public override void OnAllComplete()
        {
        }
    }
}
