/*
 * Decides whether one metafile entry must be downloaded: the promise ends with true for download,
 * false for up to date, or null after an exception. Run hands NeedToUpdate to
 * Executor.ExecuteAsync. The options choose what is compared first: a file under StreamingAssets,
 * an entry read through AndroidStreamingAssetsManager, or only the downloaded file. A bundled copy
 * whose size and CRC match the metafile wins, and any downloaded copy at the target path is then
 * deleted; otherwise the check falls back to the downloaded file. Size is compared before CRC, so
 * a mismatch avoids reading the whole file.
 */
using System;
using System.IO;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Platform;
using Fenrivia.SmartDownloader.Services;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Tasks {
    internal class PatchCheckTask : TaskBase {
        private static readonly string TAG = nameof(PatchCheckTask);

        private AwaitablePromise<bool?> promise;

        /// <summary>
        /// 8 KiB, used both as the FileStream buffer and as the chunk size for CRC reads.
        /// </summary>
        private const int FILE_STREAM_BUFFER_SIZE = 8 * 1024;
        
        private PatchCheckTaskOption checkOption;
        
        /// <summary>
        /// PatchCheckScheduler reads this after completion: true, false, or null after an
        /// exception.
        /// </summary>
        public bool? FutureResult => promise.Result;
        
        public string DestPath { get; }

        public MetafilePatchInfo MetafileInfo { get; }
        
        public string ProjectName { get; }

        public string Error { get; private set; }
        
        public PatchCheckTask(string destPath,
                              MetafilePatchInfo metafileInfo,
                              string projectName,
                              PatchCheckTaskOption option) {
            this.promise = new AwaitablePromise<bool?>();
            this.DestPath = destPath;
            this.MetafileInfo = metafileInfo;
            this.ProjectName = projectName;
            this.checkOption = option;
        }
        
        public AwaitablePromiseBase Run() {
            return Executor.ExecuteAsync(promise, pm => { NeedToUpdate(); });
        }

        private void NeedToUpdate() {
            // Path of the downloaded copy, built from DestPath, ProjectName and the entry's root
            // path and file name.
            string targetPath = PathUtil.ToFilePath(DestPath, ProjectName, MetafileInfo.RootPath, MetafileInfo.FileName);

            try {
                if (checkOption.HasFlag(PatchCheckTaskOption.COMPARE_WITH_STREAMING_ASSETS)) {
                    // The bundled copy is looked up by the relative path only, without DestPath or
                    // ProjectName.
                    var basePath = PathUtil.Combine(MetafileInfo.RootPath, MetafileInfo.FileName);
                    // The Android flag is consulted only when COMPARE_WITH_STREAMING_ASSETS is
                    // also set.
                    if (checkOption.HasFlag(PatchCheckTaskOption.COMPARE_WITH_STREAMING_ASSETS_ON_ANDROID)) {
                        promise.SetComplete(CheckAndroidStreamingAssets(basePath, targetPath));
                    } else {
                        promise.SetComplete(CheckStreamingAssets(basePath, targetPath));
                    }
                } else {
                    promise.SetComplete(CheckDownPath(targetPath));
                }
            }
            catch (Exception e) {
                SmartDlLogger.Error($"Raise exception when check update : {e?.Message}\n{e?.StackTrace}");
                SmartDlLogSender.EnqueueErrorLog(TAG, "Raise exception when check update", e, new System.Collections.Generic.Dictionary<string, string>{
                    {"path", targetPath }, 
                    {"metaFilePatchInfo", MetafileInfo?.ToString()}
                });
                Error = ResultMessage.CrcError(e);
                promise.SetComplete(null);
            }
        }
        
        /// <summary>
        /// Returns false only when the bundled file exists and matches; a missing file or any
        /// mismatch defers to CheckDownPath.
        /// </summary>
        private bool CheckStreamingAssets(string basePath, string localPath) {
            var assetsPath = $"{MetafileService.StreamingAssetsPath}/{basePath}";
            if (!File.Exists(assetsPath)) {
                return CheckDownPath(localPath);
            }
            
            using (FileStream stream = new FileStream(assetsPath, FileMode.Open, FileAccess.Read, FileShare.Read, FILE_STREAM_BUFFER_SIZE)) {
                var fileSize = stream.Length;
                if (fileSize != MetafileInfo.FileSize) {
                    SmartDlLogger.Developer(()=> $"[{MetafileInfo.FileName}] file is not same LENGTH : StreamingAssets File[{fileSize}] != Metafile[{MetafileInfo.FileSize}]");
                    return CheckDownPath(localPath);
                }

                // The CRC is computed over the stream in chunks of the shared buffer size, then
                // cast to int before it is compared with FileCheckSum.
                var crc32 = (int)Metafile.Crc32.CalculateCrc(stream, FILE_STREAM_BUFFER_SIZE);
                if (crc32 != MetafileInfo.FileCheckSum) {
                    SmartDlLogger.Developer(()=> $"[{MetafileInfo.FileName}] file is not same CRC : StreamingAssets File[{crc32}] != Metafile[{MetafileInfo.FileCheckSum}]");
                    return CheckDownPath(localPath);
                }
                
                // The bundled copy matches, so the downloaded copy at localPath is removed.
                if (File.Exists(localPath)) {
                    File.Delete(localPath);
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the same rules as CheckStreamingAssets, but the file lies inside a stream
        /// returned by AndroidStreamingAssetsManager at info.offset with length info.size. The size
        /// compared is info.size, not the stream length.
        /// </summary>
        private bool CheckAndroidStreamingAssets(string basePath, string localPath) {
            if (!AndroidStreamingAssetsManager.Instance.ExistsFile(basePath)) {
                return CheckDownPath(localPath);
            }
            
            FileStream stream;
            AndroidStreamingAssetsManager.FileReadInfo info;
            using (stream = AndroidStreamingAssetsManager.Instance.ReadFile(basePath, FILE_STREAM_BUFFER_SIZE, out info)) {
                var fileSize = info.size;
                if (fileSize != MetafileInfo.FileSize) {
                    SmartDlLogger.Developer(()=> $"[{MetafileInfo.FileName}] file is not same LENGTH : OBB File[{fileSize}] != Metafile[{MetafileInfo.FileSize}]");
                    return CheckDownPath(localPath);
                }
                
                var crc32 = (int)Metafile.Crc32.CalculateCrc(stream, info.offset, info.size, FILE_STREAM_BUFFER_SIZE);
                if (crc32 != MetafileInfo.FileCheckSum) {
                    SmartDlLogger.Developer(()=> $"[{MetafileInfo.FileName}] file is not same CRC : OBB File[{crc32}] != Metafile[{MetafileInfo.FileCheckSum}]");
                    return CheckDownPath(localPath);
                }

                if (File.Exists(localPath)) {
                    File.Delete(localPath);
                }
            }
            return false;
        }

        /// <summary>
        /// A missing file, a wrong size or a wrong CRC each mean download. For example, a metafile
        /// FileSize of 2048 and a 2000-byte local file return true without computing the CRC.
        /// </summary>
        private bool CheckDownPath(string targetPath) {
            if (!System.IO.File.Exists(targetPath)) {
                return true;
            }
            
            using (FileStream stream = new FileStream(targetPath, FileMode.Open, FileAccess.Read, FileShare.Read, FILE_STREAM_BUFFER_SIZE)) {
                var fileSize = stream.Length;
                if (fileSize != MetafileInfo.FileSize) {
                    SmartDlLogger.Developer(()=> $"[{MetafileInfo.FileName}] file is not same LENGTH : LocalFile[{fileSize}] != Metafile[{MetafileInfo.FileSize}]");
                    return true;
                }
                
                var crc32 = (int)Metafile.Crc32.CalculateCrc(stream, FILE_STREAM_BUFFER_SIZE);
                if (crc32 != MetafileInfo.FileCheckSum) {
                    SmartDlLogger.Developer(()=> $"[{MetafileInfo.FileName}] file is not same CRC : LocalFile[{crc32}] != Metafile[{MetafileInfo.FileCheckSum}]");
                    return true;
                }
            }
            return false;
        }
    }
}
