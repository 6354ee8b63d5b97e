/*
 * Fetches the CDN's metafile.json, decides which of its files need downloading, and checks the
 * destination folder before a patch starts. RequestDownloadMetafile downloads the file with
 * retries and moves the CdnUrl to its next host before each resend, then hands the bytes to
 * ParseMetafile. ParseMetafile parses them and calls FilterNeedToUpdate. That method either
 * compares the server list with the saved local metafile and answers at once, or queues one
 * PatchCheckTask per file on a PatchCheckScheduler. The filtered result is handled on the
 * Dispatcher, where the directory, write permission and free space are checked before the caller
 * gets SUCCESS. Results reach the caller through a single callback, together with the CdnUrl in
 * use.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Models.Network;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Network.Rest;
using Fenrivia.SmartDownloader.Util;
using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.Tasks;
using Fenrivia.SmartDownloader.Platform;
using Fenrivia.SmartDownloader.DeviceInfo.Native;

namespace Fenrivia.SmartDownloader.Services
{
    /// <summary>
    /// Each instance is bound to one CdnUrl, one destination folder and one DownloadConfig. The
    /// CdnUrl object is advanced by FailOver during retries and is passed back in every callback,
    /// so the caller sees the host that was in use.
    /// </summary>
    internal class MetafileService
    {
        #region Constants
        private static readonly string TAG = "MetafileService";
        /// <summary>
        /// Absolute StreamingAssets folder with backslashes turned into forward slashes and any
        /// trailing slash removed, e.g. C:\Game\Assets\StreamingAssets\ becomes
        /// C:/Game/Assets/StreamingAssets.
        /// </summary>
        public static readonly string StreamingAssetsPath = Path.GetFullPath(UnityEngine.Application.streamingAssetsPath).Replace('\\', '/').TrimEnd('/');
        #endregion

        readonly CdnUrl cdnUrl;
        readonly string downloadDestPath;
        /// <summary>
        /// Rebuilt on every read from the current CdnUrl, metafile.json and a DateTime.Now query
        /// string. Each request and each log entry therefore gets a fresh timestamp and, after
        /// FailOver, the new host.
        /// </summary>
        private string DownloadUrl => UrlUtil.AppendTimeStampQueryString(UrlUtil.Combine(cdnUrl.ToUrl(), "metafile.json"), DateTime.Now);
        private readonly int retryCount;
        private readonly DownloadConfig downloadConfig;

        public MetafileService(CdnUrl cdnUrl, string downloadDestPath, DownloadConfig downloadConfig)
        {
            this.cdnUrl = cdnUrl;
            this.downloadDestPath = downloadDestPath;
            // The per-file retry limit from the config is also used as the retry limit for the
            // metafile request.
            this.retryCount = downloadConfig.RetryDownloadCountPerFile;
            this.downloadConfig = downloadConfig;
        }

        #region RequestProjectManifest
        /// <summary>
        /// Starts the asynchronous metafile download; the callback receives either a download error
        /// or whatever ParseMetafile produces. The DOWNLOAD_METAFILE timer is started here and
        /// ended in the response handler whether or not the request succeeded.
        /// </summary>
        public void RequestDownloadMetafile(Action<InternalResult<MetafileResponse>, CdnUrl> callback)
        {
            SmartDlLogger.Trace(() => "Download metafile : " + DownloadUrl);
            StatisticsService.Instance.PartialElapsedTimeInfo.Start(PartialElapsedTimeType.DOWNLOAD_METAFILE);

            RestApi api = new RestApi(DownloadUrl);
            // The first delegate handles the final response. The second is given the api to be
            // resent; it switches the CdnUrl to its next host and points that same RestApi at the
            // rebuilt URL.
            api.GetWithRetry(retryCount, result =>
            {
                StatisticsService.Instance.PartialElapsedTimeInfo.End(PartialElapsedTimeType.DOWNLOAD_METAFILE);

                // A response counts as failed if the transport reports failure or the status is
                // negative or 400 and above, so a 404 or 503 body is never parsed.
                if (!result.IsSuccess || result.StatusCode < 0 || result.StatusCode >= 400)
                {
                    SmartDlLogger.Error("Fail to download metafile");

                    // 메타파일을 내려받을 수 없는 에러는 CDN 전체의 문제일수도 있으므로 Error 로그로 남긴다.
                    SmartDlLogSender.EnqueueErrorLog(TAG
                        , "Fail to download metafile"
                        , null
                        , new Dictionary<string, string>()
                        {
                            { "path", downloadDestPath }
                            , { "metafileUrl", DownloadUrl }
                            , { "statusCode", result.StatusCode.ToString() }
                            , { "cdnUrl", cdnUrl?.ToString() }
                        });

                    // No MetafileResponse is attached here; the message wraps the transport error
                    // text.
                    callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_METAFILE_DOWNLOAD, ResultMessage.MetafileDownloadError(result.Error), null), cdnUrl);
                }
                else
                {
                    ParseMetafile(result.Data, callback);
                }
            },
            resendApi =>
            {
                // FailOver changes the shared CdnUrl, so later callbacks and error logs report the
                // host in use at that point.
                cdnUrl.FailOver();
                resendApi.Url = DownloadUrl;
            });
        }

        /// <summary>
        /// Turns raw metafile bytes into a MetafileResponse. A parse failure or a file-not-found
        /// result is answered directly; otherwise the file list is filtered and the destination is
        /// validated on the Dispatcher before SUCCESS is reported.
        /// </summary>
        void ParseMetafile(byte[] data, Action<InternalResult<MetafileResponse>, CdnUrl> callback)
        {
            MetafileParser parser = new MetafileParser();
            ParsedData parsedData = parser.Parse(data, downloadConfig);

            // A null ParsedData means the parser rejected the bytes; the caller gets
            // ERROR_METAFILE_PARSE with no response.
            if (parsedData == null)
            {
                callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_METAFILE_PARSE, (MetafileResponse)null), cdnUrl);
                return;
            }

            // This case is answered with a response carrying zero files, and IsAllDownload decides
            // between SUCCESS_NO_DIFFERENCE and ERROR_EMPTY_FILE_LIST.
            if (parsedData.IsFileNotFound)
            {
                MetafileResponse response = new MetafileResponse(parsedData.ProjectName, parsedData.PublishDate, 0, null);

                if (downloadConfig.IsAllDownload)
                {
                    // Patch가 아니라 검증을 위한 다운로드 시를 위한 특별 처리
                    callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.SUCCESS_NO_DIFFERENCE, response), cdnUrl);
                }
                else
                {
                    callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_EMPTY_FILE_LIST, response), cdnUrl);
                }

                return;
            }

            // This timer is closed only just before the final SUCCESS callback below.
            StatisticsService.Instance.PartialElapsedTimeInfo.Start(PartialElapsedTimeType.PARSE_METAFILE);

            // FilterNeedToUpdate may invoke its callback directly or hand it to the patch check
            // scheduler. Enqueueing on the Dispatcher runs the directory, permission and disk
            // checks and the caller's callback there in either case.
            FilterNeedToUpdate(downloadDestPath, parsedData, (InternalResult<MetafileResponse> result) =>
            {
                Dispatcher.Instance.Enqueue(() =>
                {
                    MetafileResponse response = result.Result;

                    if (!result.IsSuccess)
                    {
                        // An empty message falls back to the generic PATCH_CHECK_ERROR text, while
                        // the inner result code is kept as it is.
                        string message = !string.IsNullOrEmpty(result.Message) ? result.Message : ResultMessage.PATCH_CHECK_ERROR;
                        callback?.Invoke(new InternalResult<MetafileResponse>(result.ResultCode, message, response), cdnUrl);

                        SmartDlLogSender.EnqueueErrorLog(TAG
                            , "Fail to check update files"
                            , null
                            , new Dictionary<string, string>()
                            {
                                { "result", result?.ToString() }
                                , { "path", downloadDestPath }
                                , { "metafileResponse",  response?.ToString() ?? "(null)" }
                            });

                        return;
                    }

                    // Target Path 확인.
                    try
                    {
                        // The folder is created before the permission probe because
                        // CanAccessDirectory makes a subdirectory inside it.
                        if (!Directory.Exists(downloadDestPath))
                        {
                            Directory.CreateDirectory(downloadDestPath);
                        }

                        // 쓰기 권한 확인.
                        bool canReadWrite = CanAccessDirectory(downloadDestPath);
                        if (!canReadWrite)
                        {
                            SmartDlLogger.Error("Can't access directory because of permission");
                            callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_NOT_ACCESS_DIRECTORY, ResultMessage.NO_ACCESS_DIRECTORY, response), cdnUrl);
                            return;
                        }

                        long availableDiskSpace;
                        // NativeManager reports failure through its returned string. Null or empty
                        // means availableDiskSpace was filled in; any other text is the error
                        // description.
                        string resultMessage = NativeManager.GetAvailableDiskSpace(downloadDestPath, out availableDiskSpace);

                        if (string.IsNullOrEmpty(resultMessage))
                        {
                            SmartDlLogger.Debug($"availableDiskSpace : {availableDiskSpace}");

                            // Example: 500,000,000 bytes free against a WillOccupyBytes of
                            // 600,000,000 fails with ERROR_ENOUGH_DISK_SPACE, while equal values
                            // pass.
                            if (availableDiskSpace < response.WillOccupyBytes)
                            {
                                SmartDlLogger.Error("Not enough disk space to download files");

                                SmartDlLogSender.EnqueueErrorLog(TAG
                                    , "Not enough disk space to download files"
                                    , null
                                    , new Dictionary<string, string>()
                                    {
                                        { "result", result?.ToString() }
                                        , { "path", downloadDestPath }
                                        , { "metafileResponse",  response?.ToString() }
                                        , { "willOccupyBytes", response.WillOccupyBytes.ToString() }
                                        , { "AvailableDiskSpace", availableDiskSpace.ToString() }
                                    });

                                callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_ENOUGH_DISK_SPACE, ResultMessage.NO_ENOUGH_DISK_SPACE, response), cdnUrl);
                                return;
                            }
                        }
                        else
                        {
                            // When free space can't be read, the patch is stopped rather than
                            // assumed to fit.
                            SmartDlLogger.Developer(() => "Fail to check available free disk : " + resultMessage);

                            SmartDlLogSender.EnqueueErrorLog(TAG
                                , "Fail to check available free disk : " + resultMessage
                                , null
                                , new Dictionary<string, string>()
                                {
                                    { "result", result?.ToString() }
                                    , { "path", downloadDestPath }
                                    , { "metafileResponse",  response?.ToString() }
                                });

                            callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_CHECK_DISK_SPACE, ResultMessage.CheckDiskSpaceError(resultMessage), response), cdnUrl);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // This catch also receives any failure from CreateDirectory and any
                        // non-permission exception from CanAccessDirectory, so those are reported
                        // as ERROR_CHECK_DISK_SPACE too.
                        SmartDlLogger.Developer(() => "Fail to get available free disk : " + e.Message);

                        SmartDlLogSender.EnqueueErrorLog(TAG
                            , "Fail to get available free disk", e, null);

                        callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_CHECK_DISK_SPACE, ResultMessage.CheckDiskSpaceError(e.Message), response), cdnUrl);
                        return;
                    }

                    StatisticsService.Instance.PartialElapsedTimeInfo.End(PartialElapsedTimeType.PARSE_METAFILE);
                    callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.SUCCESS, response), cdnUrl);
                });
            });
        }

        /// <summary>
        /// Decides which server files need downloading. With saved-information comparison it
        /// answers from the local metafile alone. Otherwise, or when StreamingAssets is used, it
        /// gives the callback to a PatchCheckScheduler that runs per-file checks.
        /// </summary>
        private void FilterNeedToUpdate(string destPath, ParsedData parsedData, Action<InternalResult<MetafileResponse>> callback)
        {
            // With StreamingAssets, the local metafile is not read, cleaned or loaded into
            // ProgressService in this method.
            bool useStreamingAssets = downloadConfig.UseStreamingAssets;
            LocalParsedData localParsedData = null;

            if (!useStreamingAssets)
            {
                // getting local metafile.
                localParsedData = LocalMetafileParser.Parse(downloadDestPath, parsedData.ProjectName);

                // 서버에서 삭제된 파일 로컬에서도 삭제
                if (localParsedData != null && downloadConfig.ClearUnusedResources)
                {
                    // This returns true only when at least one entry was removed, and only then is
                    // the local metafile written back.
                    if (ClearUnusedResources(parsedData, localParsedData, parsedData.ProjectName))
                    {
                        // 삭제된 파일이 있다면 로컬메타파일을 다시 저장한다.
                        LocalMetafileParser.Save(localParsedData);
                    }
                }

                if (downloadConfig.PatchCompareFunction == PatchCompareType.SAVED_INFORMATION ||
                    downloadConfig.PatchCompareFunction == PatchCompareType.SAVED_INFORMATION_AND_SIMPLE_FILE_SCAN)
                {
                    // 로컬파일 정보와 서버파일 정보를 비교해서 다운로드 검색에 대한 비교를 하고, ParsedData를 갱신하여 콜백준다.
                    if (localParsedData != null)
                    {
                        // FileList is replaced by only the differing entries, so the response
                        // count and list below describe just the files to fetch.
                        parsedData.FileList = CompareMetafile(parsedData, localParsedData, parsedData.ProjectName);
                        if (parsedData.FileList.Count == 0)
                        {
                            // Patch 대상이 0일경우에는 추가로 StreamingAssets를 대상으로 체크하지 않고 
                            //  메타파일 변경이 없다는(SUCCESS_NO_DIFFERENCE) 코드로 에러를 대체한다.
                            callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.SUCCESS_NO_DIFFERENCE
                                    , new MetafileResponse(parsedData.ProjectName, parsedData.PublishDate, 0, null)));
                            return;
                        }
                    }
                    else
                    {
                        // With no saved metafile, a new local record is created for this project
                        // and publish date, and every server file stays in the patch list.
                        localParsedData = LocalParsedData.Create(downloadDestPath, parsedData.ProjectName, parsedData.PublishDate);
                    }

                    // ProgressService later adds each completed file to this record and saves it
                    // through LocalMetafileParser.
                    ProgressService.Instance.LoadLocalMetafile(localParsedData);

                    // The count comes from the filtered list; for example, 3 changed files out of
                    // 120 on the server gives a count of 3.
                    MetafileResponse response = new MetafileResponse(parsedData.ProjectName,
                                parsedData.PublishDate,
                                parsedData.FileList.Count,
                                new List<MetafilePatchInfo>(parsedData.FileList.Values));
                    callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.SUCCESS, response));
                    return;
                }

                // Without saved-information comparison every file goes to the scheduler, but a
                // local record is still loaded so that completions can be saved.
                if (localParsedData == null)
                {
                    localParsedData = LocalParsedData.Create(downloadDestPath, parsedData.ProjectName, parsedData.PublishDate);
                }
                ProgressService.Instance.LoadLocalMetafile(localParsedData);
            }

            // 이후 로직들은 병렬작업으로 처리한다.
            PatchCheckTaskOption patchOption = PatchCheckTaskOption.DEFAULT;
            // Flags accumulate on top of DEFAULT: the StreamingAssets comparison, plus the Android
            // variant when running on Android.
            if (useStreamingAssets)
            {
                patchOption |= PatchCheckTaskOption.COMPARE_WITH_STREAMING_ASSETS;
                if (PlatformUtil.IsAndroidPlatform())
                {
                    patchOption |= PatchCheckTaskOption.COMPARE_WITH_STREAMING_ASSETS_ON_ANDROID;
                    try
                    {
                        // If Android initialization fails, the check stops before any task is
                        // queued, and the response carries a file count of -1.
                        AndroidStreamingAssetsManager.Instance.Initialize();
                    }
                    catch (Exception e)
                    {
                        MetafileResponse response = new MetafileResponse(null, null, -1, null);
                        callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_PATCH_CHECK
                                , ResultMessage.ANDROID_STREAMING_ASSETS_INITIALIZE_ERROR + " (" + e.Message + ")"
                                , response));
                        return;
                    }
                }
            }

            // One PatchCheckTask is queued per server file, all sharing destPath, the project name
            // and the option flags. On this path the scheduler holds the callback.
            PatchCheckScheduler scheduler = new PatchCheckScheduler(parsedData, callback);
            foreach (var item in parsedData.FileList)
            {
                scheduler.Enqueue(new PatchCheckTask(destPath, item.Value, parsedData.ProjectName, patchOption));
            }
            // The count returned by ThreadCountSelector sets how many tasks the coroutine runs at
            // once, and completion is polled through scheduler.IsComplete.
            int parallelCount = ThreadCountSelector.Instance.GetPlatformThreadCount(-1);
            scheduler.StartCoroutine(parallelCount, () => scheduler.IsComplete, (task, ex) =>
            {
            });
        }

        /// <summary>
        /// Returns a new dictionary holding only the server entries that need downloading. An entry
        /// is skipped when the local record has the same key and checksum and, in
        /// SAVED_INFORMATION_AND_SIMPLE_FILE_SCAN mode, the file on disk also has the server's
        /// size.
        /// </summary>
        private Dictionary<string, MetafilePatchInfo> CompareMetafile(ParsedData uploadData, LocalParsedData localData, string projectName)
        {
            Dictionary<string, MetafilePatchInfo> fileList = uploadData.FileList;
            Dictionary<string, MetafilePatchInfo> localFileList = localData.FileList;

            MetafilePatchInfo uploadFileInfo;
            MetafilePatchInfo localFileInfo;

            Dictionary<string, MetafilePatchInfo> newFileList = new Dictionary<string, MetafilePatchInfo>();

            bool useSimpleFileCompare = downloadConfig.PatchCompareFunction == PatchCompareType.SAVED_INFORMATION_AND_SIMPLE_FILE_SCAN;

            foreach (KeyValuePair<string, MetafilePatchInfo> item in fileList)
            {
                uploadFileInfo = item.Value;

                // A key absent from the local record falls through to the Add below.
                if (localFileList.TryGetValue(item.Key, out localFileInfo))
                {
                    // Local File and Server File CheckSum Compare
                    if (uploadFileInfo.FileCheckSum == localFileInfo.FileCheckSum)
                    {
                        if (!useSimpleFileCompare)
                        {
                            // simple compare not need. 
                            continue;
                        }

                        // 파일크기를 체킹까지만 한다. (application이 다운로드 중 강제종료 후 long term pause가 없을 경우
                        //                              LocalFileInfo에 fileCheckSum 정보가 다운로드가 완료되면서 쓰일 수 있기 때문)
                        try
                        {
                            FileInfo fileState = new FileInfo(PathUtil.ToFilePath(downloadDestPath, projectName, localFileInfo.RootPath, localFileInfo.FileName));
                            // Example: with matching checksums, a server size of 2048 and a
                            // 1024-byte file on disk, the entry is kept for download.
                            if (uploadFileInfo.FileSize == fileState.Length)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // This line is reached for new keys, changed checksums, size mismatches and any
                // exception while reading the file, such as a file not on disk, so doubtful
                // entries are downloaded again.
                newFileList.Add(item.Key, uploadFileInfo);
            }

            return newFileList;
        }

        /// <summary>
        /// Deletes files that the local metafile lists but the server no longer does, and removes
        /// their entries from localData. It then deletes parent folders left with no files and
        /// returns whether any entry was removed.
        /// </summary>
        private bool ClearUnusedResources(ParsedData uploadData, LocalParsedData localData, string projectName)
        {
            bool modified = false;

            // The keys are copied first, so the loop does not enumerate FileList while
            // localData.Remove changes the record.
            List<string> localFiles = new List<string>(localData.FileList.Keys);
            HashSet<string> deletedRoots = new HashSet<string>();

            try
            {
                // 로컬 메타파일에 정보가 있지만 서버 메타파일에는 정보가 없는 경우는 삭제한다.
                foreach (string name in localFiles)
                {
                    MetafilePatchInfo localFileInfo = null;
                    // TryGetValue runs before Remove so the entry's RootPath and FileName are
                    // still available to build the file path.
                    if (uploadData.FileList.ContainsKey(name) == false && localData.FileList.TryGetValue(name, out localFileInfo))
                    {
                        if (localData.Remove(name))
                        {
                            string filePath = PathUtil.ToFilePath(downloadDestPath, projectName, localFileInfo.RootPath, localFileInfo.FileName);
                            // A file already gone from disk is not an error; its entry is still
                            // dropped.
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }

                            // The set keeps each root once, so every affected folder is checked a
                            // single time.
                            deletedRoots.Add(localFileInfo.RootPath);

                            modified = true;
                        }
                    }
                }

                // 삭제된 폴더 중에 비어있는 폴더 삭제
                foreach (string root in deletedRoots)
                {
                    string path = PathUtil.ToTargetDirectory(downloadDestPath, projectName, root);
                    
                    // Only files are counted here. A folder that still has subfolders makes
                    // Directory.Delete throw, and the catch below logs that.
                    if (Directory.GetFiles(path).Length == 0)
                    {
                        Directory.Delete(path);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the remaining deletions, but modified still reports removals
                // already made, so the caller saves them.
                SmartDlLogger.Error("Failure to remove unused resources", e);

                SmartDlLogSender.EnqueueErrorLog(TAG
                    , "Failure to remove unused resources."
                    , e
                    , new Dictionary<string, string>()
                    {
                        { "errorMessage", e.Message}
                    });
            }

            return modified;
        }

        /// <summary>
        /// Probes write access by creating and deleting a permission_test subdirectory. Only
        /// UnauthorizedAccessException yields false; other exceptions propagate to the caller's
        /// catch.
        /// </summary>
        private bool CanAccessDirectory(string path)
        {
            try
            {
                string tempPath = Path.Combine(path, "permission_test");
                Directory.CreateDirectory(tempPath);
                Directory.Delete(tempPath);
                return true;
            }
            // ReSharper disable CatchClauseAlwaysBreaksGlobalContext
            catch (UnauthorizedAccessException e)
            // ReSharper restore CatchClauseAlwaysBreaksGlobalContext
            {
                SmartDlLogger.Error("Can't access " + path, e);

                SmartDlLogSender.EnqueueErrorLog(TAG, "Can't access disk", e,
                    new Dictionary<string, string>()
                    {
                        { "path", path }
                    });

                return false;
            }
        }
        #endregion
    }
}
