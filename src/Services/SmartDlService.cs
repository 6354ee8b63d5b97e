/*
 * Drives one download session at a time through a small state machine: NOTHING, CHECKING (metafile
 * fetched but not downloaded) and DOWNLOADING. CheckDownload and the five-argument StartDownload
 * both run OnStartDownload, which resets progress and statistics, starts log sending and requests
 * the API, then fetches the metafile through OnReceiveApiResponse and hands it to
 * OnReceiveMetafile. In CHECKING the metafile and its CDN url are cached, so the one-argument
 * StartDownload can later verify them and start DownloadService without fetching again. Results
 * after a session starts pass through the wrapper from ComposeCallback, which sends statistics
 * where needed, tears down the dispatcher and download and, except after a successful check,
 * resets state before calling the user.
 */
using System;
using System.Linq;
using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.DeviceInfo;
using Fenrivia.SmartDownloader.Injection;
using Fenrivia.SmartDownloader.Util;
using Fenrivia.SmartDownloader.Models.Network;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Concurrent;

namespace Fenrivia.SmartDownloader.Services
{
    internal class SmartDlService
    {
        private static readonly string TAG = typeof(SmartDlService).Name;
        /// <summary>
        /// Single shared instance; the private constructor keeps the state machine unique.
        /// </summary>
        public static SmartDlService Instance { get; } = new SmartDlService();

        /// <summary>
        /// Holds what a check finds so a later StartDownload(callback) can proceed from it;
        /// metafileResponse is only filled when the state is CHECKING.
        /// </summary>
        private struct CacheData
        {
            public CdnUrl cdnUrl;
            public string downPath;
            public DownloadConfig config;
            public MetafileResponse metafileResponse;

            public void Clear()
            {
                downPath = string.Empty;
                cdnUrl = null;
                config = null;
                metafileResponse = null;
            }
        }

        private enum State
        {
            NOTHING,
            CHECKING,
            DOWNLOADING,
        }

        private State state;
        private CacheData cacheData;
        private Action<DownloadResult> resultCallback;

        /// <summary>
        /// CHECKING counts as busy, so after a successful check another CheckDownload or full
        /// StartDownload answers ALREADY_DOWNLOADING until the session ends or StopDownload resets
        /// it.
        /// </summary>
        public bool IsDownloadingState => state == State.CHECKING || state == State.DOWNLOADING;

        private SmartDlService()
        {
        }

        /// <summary>
        /// Busy callers get ALREADY_DOWNLOADING straight away, without the composed wrapper, so no
        /// statistics are sent and no state is touched.
        /// </summary>
        public void CheckDownload(string appkey, string serviceName, string downPath, DownloadConfig config, Action<DownloadResult> callback)
        {
            if (IsDownloadingState)
            {
                callback?.Invoke(new DownloadResult(ResultCode.ALREADY_DOWNLOADING, false, ResultMessage.ALREADY_DOWNLOADING));
                return;
            }

            state = State.CHECKING;
            // Only the check path stores downPath and config; the one-argument StartDownload
            // relies on them.
            cacheData.downPath = downPath;
            cacheData.config = config;

            OnStartDownload(appkey, serviceName, downPath, config, callback);
        }

        /// <summary>
        /// Second half of a check. Calling it before CheckDownload, or after the check ended with
        /// anything but SUCCESS (which resets state), throws InvalidOperationException.
        /// </summary>
        public void StartDownload(Action<DownloadResult> callback)
        {
            if (state == State.NOTHING)
            {
                throw new InvalidOperationException("Use after calling CheckDownload.");
            }

            if (state == State.DOWNLOADING)
            {
                callback?.Invoke(new DownloadResult(ResultCode.ALREADY_DOWNLOADING, false, ResultMessage.ALREADY_DOWNLOADING));
                return;
            }

            state = State.DOWNLOADING;
            // Replaces the check's composed callback, so the new caller gets the remaining
            // results.
            OnVerifyMetafile(callback);
        }

        /// <summary>
        /// Fetches and downloads in one go; since state is DOWNLOADING from the start,
        /// OnReceiveMetafile goes straight on to DownloadService.
        /// </summary>
        public void StartDownload(string appkey, string serviceName, string downPath, DownloadConfig config, Action<DownloadResult> callback)
        {
            if (IsDownloadingState)
            {
                callback?.Invoke(new DownloadResult(ResultCode.ALREADY_DOWNLOADING, false, ResultMessage.ALREADY_DOWNLOADING));
                return;
            }

            state = State.DOWNLOADING;

            OnStartDownload(appkey, serviceName, downPath, config, callback);
        }

        private void OnStartDownload(string appkey, string serviceName, string downPath, DownloadConfig config, Action<DownloadResult> callback)
        {
            // Composed before any async work, so every later outcome, including API failure,
            // passes through the teardown in ComposeCallback.
            resultCallback = ComposeCallback(callback);

            // Must run before the config is stored or passed on, since it rewrites the config's
            // comparison settings in place.
            ApplyDeprecatedAPI(config);

            // Progress and statistics are reset per session, then statistics are filled with this
            // run's app key, service name and config.
            ProgressService.Instance.Initialize();

            IDeviceInfoCollector collector = Injector.Instance.Resolve<IDeviceInfoCollector>();

            StatisticsService.Instance.Initialize(collector);
            StatisticsService.Instance.SetUserAppkey(appkey);
            StatisticsService.Instance.SetServiceName(serviceName);
            StatisticsService.Instance.SetDownloadConfig(config);

            SmartDlLogger.Developer(() => $"{collector.ToString()}");

            SmartDlLogSender.Instance.StartCoroutine(collector, config);

            SmartDlApiService.Instance.RequestApi(appkey, serviceName, config, result =>
            {
                // An API failure ends the session here with the API's own code and message.
                if (!result.IsSuccess)
                {
                    resultCallback?.Invoke(new DownloadResult(result.ResultCode, isCompleted: false, result.Message));
                    return;
                }

                var apiResult = result.Result;
                SmartDlLogger.Developer(() => "CDN Url : " + (apiResult?.CdnUrl?.ToString() ?? "invalid cdn"));
                OnReceiveApiResponse(apiResult, downPath, config);
            });
        }

        private void OnReceiveApiResponse(ApiResult apiResult, string downPath, DownloadConfig config)
        {
            // A response that arrived but fails IsValid is reported as ERROR_REQUEST_API with the
            // invalid-response message.
            if (!apiResult.IsValid)
            {
                SmartDlLogger.Debug($"Invalid API Result : {apiResult}");
                resultCallback?.Invoke(new DownloadResult(ResultCode.ERROR_REQUEST_API, isCompleted: false, ResultMessage.INVALID_RESPONSE_API));
                return;
            }

            // The CDN url is cached for both paths; the relation key then becomes the relationkey
            // statistics field.
            cacheData.cdnUrl = apiResult.CdnUrl;
            StatisticsService.Instance.SetUserRelationKey(apiResult.RelationKey);

            var metafileService = new MetafileService(apiResult.CdnUrl, downPath, config);
            metafileService.RequestDownloadMetafile((result, cdnUrl) =>
            {
                if (!result.IsSuccess)
                {
                    // Falls back to the metafile parse message when the service gives none, so the
                    // caller never gets an empty message.
                    var message = !string.IsNullOrEmpty(result.Message) ? result.Message : ResultMessage.METAFILE_PARSE_ERROR;
                    resultCallback?.Invoke(new DownloadResult(result.ResultCode, isCompleted: false, message));
                    return;
                }

                OnReceiveMetafile(cdnUrl, downPath, config, result.Result);
            });
        }

        /// <summary>
        /// Works only from cacheData, so it needs a prior successful check. VerifyService runs over
        /// the cached metafile first, and DownloadService starts with the same cached values only
        /// if that succeeds.
        /// </summary>
        private void OnVerifyMetafile(Action<DownloadResult> callback)
        {
            resultCallback = ComposeCallback(callback);

            var verifyService = new VerifyService(cacheData.cdnUrl, cacheData.metafileResponse, cacheData.downPath, cacheData.config);
            verifyService.VerifyMetafile(result =>
            {
                if (!result.IsSuccess)
                {
                    var message = !string.IsNullOrEmpty(result.Message) ? result.Message : ResultMessage.METAFILE_PARSE_ERROR;
                    resultCallback?.Invoke(new DownloadResult(result.ResultCode, isCompleted: false, message));
                    return;
                }

                DownloadService.Instance.StartDownload(cacheData.cdnUrl, cacheData.downPath, cacheData.config, cacheData.metafileResponse, resultCallback);
            });
        }

        private void OnReceiveMetafile(CdnUrl cdnUrl, string downPath, DownloadConfig config, MetafileResponse response)
        {
            SmartDlLogger.Debug($"Update patch list count is {response.PatchFileCount}");
            // Having no files to patch ends the session as SUCCESS_NO_DIFFERENCE, which clears
            // state even on the check path.
            if (response.PatchFileCount == 0)
            {
                ProgressService.Instance.Complete();

                resultCallback?.Invoke(new DownloadResult(ResultCode.SUCCESS_NO_DIFFERENCE, isCompleted: true, ResultMessage.SUCCESS_NO_DIFF));
                return;
            }

            var patchList = response.PatchInfoList;
            // The run is incremental when only part of the files need patching; e.g. 100 files in
            // total and 12 in the patch list gives true.
            StatisticsService.Instance.SetIncremental(response.TotalFileCount != patchList.Count);
            StatisticsService.Instance.SetMetafileName("metafile.json_" + response.PublishDate);
            StatisticsService.Instance.SetStartDownloadInfo(downPath, response.WillOccupyBytes);

            ProgressService.Instance.ThreadCount = ThreadCountSelector.Instance.GetPlatformThreadCount();
            // Total planned bytes are the sum of each patch entry's FileCompSize; e.g. entries of
            // 10 and 30 give 40.
            ProgressService.Instance.TotalWillDownloadBytes = patchList.Select(p => p.FileCompSize).Sum();
            ProgressService.Instance.TotalWillDownloadFileCount = patchList.Count;
            // Progress is marked complete if the list itself is empty, even though PatchFileCount
            // was non-zero.
            if (ProgressService.Instance.TotalWillDownloadFileCount == 0)
            {
                ProgressService.Instance.Complete();
            }

            // A check stops here: the metafile is cached and SUCCESS is reported, which leaves the
            // state CHECKING for the one-argument StartDownload.
            if (state == State.CHECKING)
            {
                cacheData.metafileResponse = response;
                resultCallback?.Invoke(new DownloadResult(ResultCode.SUCCESS, isCompleted: true, ResultMessage.SUCCESS_DOWNLOAD_INFO_CHECKED));
                return;
            }

            DownloadService.Instance.StartDownload(cdnUrl, downPath, config, response, resultCallback);
        }

        /// <summary>
        /// Wraps the user callback so each outcome cleans up in the right order. SUCCESS after a
        /// real download, and any unlisted code treated as failure, first send statistics and tear
        /// down only in the send's completion. SUCCESS from a check just disposes the dispatcher
        /// and keeps state and cache. No-difference, metafile change, user cancel and disk-space
        /// codes skip statistics and tear down at once.
        /// </summary>
        private Action<DownloadResult> ComposeCallback(Action<DownloadResult> callback)
        {
            return result =>
            {
                SmartDlLogger.Debug($"Result callback : {result}");
                switch (result.Code)
                {
                    case ResultCode.SUCCESS:
                        if (state == State.DOWNLOADING)
                        {
                            StatisticsService.Instance.Send(result, () =>
                            {
                                Dispatcher.Instance.Dispose();
                                DownloadService.Instance.StopDownload();
                                ClearCacheData();
                                callback?.Invoke(result);
                            });
                        }
                        else
                        {
                            Dispatcher.Instance.Dispose();
                            callback?.Invoke(result);
                        }

                        break;

                    case ResultCode.SUCCESS_NO_DIFFERENCE:
                    case ResultCode.ERROR_CHANGE_METAFILE:
                    case ResultCode.USER_CANCEL:
                    case ResultCode.ERROR_ENOUGH_DISK_SPACE:
                        Dispatcher.Instance.Dispose();
                        DownloadService.Instance.StopDownload();
                        ClearCacheData();
                        callback?.Invoke(result);
                        break;
                    default:
                        // The failure message is recorded before sending so it appears in the
                        // statistics log.
                        StatisticsService.Instance.SetErrorMessage(result.Message);
                        StatisticsService.Instance.Send(result, () =>
                        {
                            Dispatcher.Instance.Dispose();
                            DownloadService.Instance.StopDownload();
                            ClearCacheData();
                            callback?.Invoke(result);
                        });

                        break;
                }
            };
        }

        /// <summary>
        /// Cancels through the composed callback, so the user hears USER_CANCEL and the teardown
        /// runs; when idle it only logs an error.
        /// </summary>
        public void StopDownload()
        {
            if (!IsDownloadingState)
            {
                SmartDlLogger.Error("Can't stop download because it is NOT downloading");
                return;
            }

            DownloadService.Instance.StopDownload();
            resultCallback?.Invoke(new DownloadResult(ResultCode.USER_CANCEL, isCompleted: false, ResultMessage.USER_CANCEL));
            ClearCacheData();
        }

        private void ClearCacheData()
        {
            state = State.NOTHING;
            cacheData.Clear();
        }

        /// <summary>
        /// Maps the older CheckOption flags onto the newer settings; DEFAULT leaves whatever the
        /// newer settings already hold.
        /// </summary>
        private void ApplyDeprecatedAPI(DownloadConfig config)
        {
            if (config.CheckOption == PatchCheckOption.DEFAULT)
            {
                return;
            }

            // Overwritten either way: false when the streaming-assets flag is absent.
            config.UseStreamingAssets = config.CheckOption.HasFlag(PatchCheckOption.COMPARE_WITH_STREAMING_ASSETS);
            // The saved-data-plus-scan flag is tested first, so it wins when both saved-data flags
            // are set; with neither, INTERGRITY is chosen.
            if (config.CheckOption.HasFlag(PatchCheckOption.CHECK_LIST_WITH_SAVED_DATA_AND_LOCAL_SCAN))
            {
                config.PatchCompareFunction = PatchCompareType.SAVED_INFORMATION_AND_SIMPLE_FILE_SCAN;
            }
            else if (config.CheckOption.HasFlag(PatchCheckOption.CHECK_LIST_WITH_SAVED_DATA))
            {
                config.PatchCompareFunction = PatchCompareType.SAVED_INFORMATION;
            }
            else
            {
                config.PatchCompareFunction = PatchCompareType.INTERGRITY;
            }
        }
    }
}
