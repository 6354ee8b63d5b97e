/*
 * Runs one PatchCheckTask per metafile entry through ConcurrentSchedulerBase and gathers into
 * patchInfoList the entries whose check answered true. A false answer marks the entry as done in
 * ProgressService. A null answer, which the task sets after an exception, cancels the whole run.
 * OnAllComplete reports success with the gathered list and the full file count, and OnCancel
 * reports ERROR_PATCH_CHECK with empty fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Services;

namespace Fenrivia.SmartDownloader.Tasks {
    internal class PatchCheckScheduler : ConcurrentSchedulerBase<PatchCheckTask> {
        
        
        private readonly Metafile.ParsedData parsedData;
        
        private readonly Action<InternalResult<MetafileResponse>> callback;
        
        private readonly List<MetafilePatchInfo> patchInfoList = new List<MetafilePatchInfo>();
        
        /// <summary>
        /// Counts tasks that finished with an answer. It is incremented with Interlocked, and
        /// IsComplete compares it with the number of files.
        /// </summary>
        private int completeCount;

        public bool IsComplete => parsedData.FileList.Count == completeCount;

        public PatchCheckScheduler(Metafile.ParsedData parsedData, Action<InternalResult<MetafileResponse>> callback) : base(parsedData.FileList.Count) {
            this.parsedData = parsedData;
            this.callback = callback;
        }

        public override AwaitableBase OnNext(int threadIndex, PatchCheckTask task) {
            return task.Run();
        }

        /// <summary>
        /// For example, three files answering true, false and true leave two entries in the list
        /// and bring completeCount to 3.
        /// </summary>
        public override void OnComplete(int threadIndex, PatchCheckTask task) {

            if (task.FutureResult.HasValue) {
                if (task.FutureResult.Value) {
                    patchInfoList.Add(task.MetafileInfo);
                } else {
                    ProgressService.Instance.CompleteTaskInfo(task.MetafileInfo);
                }

                Interlocked.Increment(ref completeCount);
                return;
            }

            SmartDlLogger.Developer(() => $"PatchCheckScheduler error : {task?.Error}");
            Cancel();
        }

        public override void OnAllComplete() {
            var metafileResponse = new MetafileResponse(parsedData.ProjectName, parsedData.PublishDate, parsedData.FileList.Count, patchInfoList);
            callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.SUCCESS, metafileResponse));
        }

        public override void OnCancel() {
            // A totalFileCount of -1 and null fields mark the failed response.
            var metafileResponse = new MetafileResponse(projectName: null, publishDate: null, totalFileCount: -1, patchInfoList: null);
            callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_PATCH_CHECK, metafileResponse));
        }
    }
}
