/*
 * Decides which files listed in a parsed metafile must be downloaded. Each PatchCheckTask runs its
 * check through ExecuteAsync and completes with true when the local file is missing or differs in
 * length or CRC, false when it matches, or null when an exception occurs. PatchCheckScheduler runs
 * these tasks with a capacity equal to the file count and collects the files that returned true.
 * It counts the non-null results and cancels on the first null one. The callback receives either
 * Ok with the collected files or ErrorFileUpdateCheck with an empty response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Metafile
{
    /// <summary>
    /// The result has three states: true means update needed, false means up to date, and null
    /// means the check failed and Error holds a message.
    /// </summary>
    internal class PatchCheckTask : AwaitablePromise<bool?>
    {
        //----------------------------------------------------------------------
        //  internal properties
        //----------------------------------------------------------------------
        internal string DestPath { get; }
        internal MetafilePatchInfo MetafileInfo { get; }
        internal string ProjectName { get; }
        internal string Error { get; private set; }

        //----------------------------------------------------------------------
        //  constructor
        //----------------------------------------------------------------------
        internal PatchCheckTask(
            string destPath,
            MetafilePatchInfo metafileInfo,
            string projectName)
        {
            DestPath = destPath;
            MetafileInfo = metafileInfo;
            ProjectName = projectName;
        }

        //----------------------------------------------------------------------
        //  internal methods
        //----------------------------------------------------------------------
        internal AwaitablePromiseBase Run()
        {
            // The lambda ignores its argument because NeedToUpdate sets this promise's result
            // itself.
            return this.ExecuteAsync(pm => { NeedToUpdate(); });
        }

        //----------------------------------------------------------------------
        //  private methods
        //----------------------------------------------------------------------
        private void NeedToUpdate()
        {
            // The local path is built from the destination, the project name and the file's root
            // path and name.
            var path = PathUtil.ToFilePath(DestPath, ProjectName, MetafileInfo.RootPath, MetafileInfo.FileName);

            try
            {
                if (!File.Exists(path))
                {
                    // A missing file always needs downloading, so no stream is opened.
                    SetComplete(true);
                    return;
                }

                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var localLength = stream.Length;

                    // The length is compared before the CRC, so a file of 1000 bytes against a
                    // metafile size of 1024 returns true without reading its contents.
                    if (localLength != MetafileInfo.FileSize)
                    {
                        SmartDlLogger.Developer(() =>
                            $"[{MetafileInfo.FileName}] file is not same LENGTH : " +
                            $"LocalFile[{localLength}] != Metafile[{MetafileInfo.FileSize}]");

                        SetComplete(true);
                        return;
                    }

                    // The CRC is computed from the open stream and compared as an int against
                    // FileCheckSum.
                    var localCrc = (int) Crc32.CalculateCrc(stream);

                    if (localCrc != MetafileInfo.FileCheckSum)
                    {
                        SmartDlLogger.Developer(() =>
                            $"[{MetafileInfo.FileName}] file is not same CRC : " +
                            $"LocalFile[{localCrc}] != Metafile[{MetafileInfo.FileCheckSum}]");

                        SetComplete(true);
                        return;
                    }
                }

                // This is reached only when the file exists and both its length and its CRC match.
                SetComplete(false);
            }
            catch (Exception e)
            {
                SmartDlLogger.Error(
                    $"Raise exception when check update : {e?.Message}\n{e?.StackTrace}");

                Error = Constants.ErrorMessage.CrcError(e);
                // A null result is what makes PatchCheckScheduler cancel the whole check.
                SetComplete(null);
            }
        }
    }

    internal class PatchCheckScheduler : ConcurrentSchedulerBase<PatchCheckTask>
    {
        //----------------------------------------------------------------------
        //  private fields
        //----------------------------------------------------------------------
        private readonly ParsedData _parsedData;
        private readonly Action<InternalResult, MetafileResponse> _callback;
        /// <summary>
        /// This counts checks that produced a true or false result. It is incremented with
        /// Interlocked.
        /// </summary>
        private int _completeCount;
        private readonly List<MetafilePatchInfo> _patchInfoList = new List<MetafilePatchInfo>();

        //----------------------------------------------------------------------
        //  internal properties
        //----------------------------------------------------------------------
        internal bool IsComplete => _parsedData.FileList.Count == _completeCount;

        //----------------------------------------------------------------------
        //  public methods
        //----------------------------------------------------------------------
        internal PatchCheckScheduler(ParsedData parsedData, Action<InternalResult, MetafileResponse> callback) : base(
            parsedData.FileList.Count)
        {
            // The base capacity passed above equals the number of files, so all checks can be in
            // flight at once.
            _parsedData = parsedData;
            _callback = callback;
        }

        internal override AwaitableFutureBase OnNext(PatchCheckTask task)
        {
            return task.Run();
        }

        internal override void OnComplete(PatchCheckTask task)
        {
            if (task.Result != null)
            {
                // Only files that need updating are kept, so an up-to-date file increments the
                // count but is not listed.
                if (task.Result == true)
                    _patchInfoList.Add(task.MetafileInfo);

                Interlocked.Increment(ref _completeCount);
            }
            else
            {
                SmartDlLogger.Developer(() => $"{nameof(PatchCheckScheduler)} error : {task?.Error}");
                // A failed check is not counted; it calls Cancel on the whole scheduler instead.
                Cancel();
            }
        }

        internal override void OnAllComplete()
        {
            // The response carries the project name, publish date, total file count and only those
            // files that need downloading.
            _callback?.Invoke(new InternalResult {ResultCode = ResultCode.Ok},
                new MetafileResponse(_parsedData.ProjectName, _parsedData.PublishDate, _parsedData.FileList.Count,
                    _patchInfoList));
        }

        internal override void OnCancel()
        {
            // A count of -1 and null fields mark a failed check, rather than an empty result.
            _callback?.Invoke(new InternalResult {ResultCode = ResultCode.ErrorFileUpdateCheck},
                new MetafileResponse(null, null, -1, null));
        }
    }
}
