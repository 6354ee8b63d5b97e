/*
 * Extracts one zip archive into a target directory on a background executor, then deletes the
 * archive. The returned promise either completes or carries the exception. IsComplete is set
 * through the OnComplete event from TaskBase. Cancel reaches an extraction through a token that
 * each run creates afresh.
 */
using System;
using System.IO;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.ThirdParty.Compress.Zip;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Tasks
{
    internal class UnzipTask : TaskBase
    {
        internal string FileName { get; }

        internal bool IsComplete { get; private set; }

        private ZipFile.CancellationToken _cancellationToken;
        private readonly string _zipFilePath;
        private readonly string _targetDirectoryPath;

        internal UnzipTask(string zipFilePath, string targetDirectoryPath)
        {
            _zipFilePath         = zipFilePath;
            _targetDirectoryPath = targetDirectoryPath;
            FileName         = Path.GetFileName(_zipFilePath);
            OnComplete += () => IsComplete = true;
        }

        internal AwaitableBase UnzipAndSaveAsync()
        {
            // A fresh token per run means Cancel before any run has no effect, and Cancel only
            // reaches the latest run.
            _cancellationToken = new ZipFile.CancellationToken();
            return Executor.ExecuteAsync(stateInfo =>
            {
                var promise = stateInfo as AwaitablePromise;
                try
                {
                    using (FileStream fs = new FileStream(_zipFilePath, FileMode.Open))
                    using (var zipFile = ZipFile.Read(fs))
                    {
                        zipFile.ExtractToDirectory(_targetDirectoryPath, _cancellationToken);
                    }
                    // The archive is deleted only after extraction returns without throwing, so a
                    // run that throws leaves the zip file in place.
                    FileUtil.DeleteFileIfExists(_zipFilePath);
                    promise?.SetComplete();
                }
                catch (Exception e)
                {
                    Dispatcher.Instance.LogError("Raise exception when unzip a [" + FileName + "] file : " + e);
                    // Errors are logged with the file name and handed to the promise instead of
                    // being rethrown on the worker.
                    promise?.SetException(e);
                }
            });
        }

        internal void Cancel()
        {
            _cancellationToken?.Cancel();
        }
    }
}
