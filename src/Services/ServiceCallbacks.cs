/*
 * Continues a download after the service-info API answers: checks the result, records the relation
 * key, fetches the metafile from the returned CDN, then either finishes with no difference or
 * hands the patch list to DownloadService. Control moves through nested callbacks, and each early
 * exit reports once through the caller's callback, which may be null. Along the way it writes into
 * shared singletons, StatisticsService, ProgressService and ThreadCountSelector, so progress
 * totals and thread count are set before StartDownload runs.
 */
using System;
using System.Linq;
using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.DeviceInfo.Native;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Models.Network;

namespace Fenrivia.SmartDownloader.Services
{
    internal static class ServiceCallbacks
    {
        /// <summary>
        /// Used as the source name on the debug log entry sent before the download starts.
        /// </summary>
        private static readonly string Tag = typeof(ServiceCallbacks).Name;

        /// <summary>
        /// Entry point after the service-info call: an invalid result ends with ERROR_REQUEST_API;
        /// otherwise the relation key is recorded and the metafile is requested from the returned
        /// CDN.
        /// </summary>
        internal static void OnReceiveApiResponse(ApiResult apiResult, string downPath, DownloadConfig config, Action<DownloadResult> callback)
        {
            if (!apiResult.IsValid)
            {
                SmartDlLogger.Debug($"Invalid API Result : {apiResult}");
                callback?.Invoke(new DownloadResult(ResultCode.ERROR_REQUEST_API, false, Constant.ResultMessage.INVALID_RESPONSE_API));
                return;
            }

            StatisticsService.Instance.SetUserRelationKey(apiResult.RelationKey);
            // A new MetafileService is created per call, pointed at the CDN URL from the API
            // response and the local download path.
            var service = new MetafileService(apiResult.CdnUrl, downPath, config);

            service.RequestDownloadMetafile((result, cdnUrl) =>
            {
                if (!result.IsSuccess)
                {
                    // Falls back to METAFILE_PARSE_ERROR when the failure carries no message, so the
                    // callback always gets a non-empty message.
                    var message = string.IsNullOrEmpty(result.Message) ? Constant.ResultMessage.METAFILE_PARSE_ERROR : result.Message;
                    callback?.Invoke(new DownloadResult(result.ResultCode, false, message));
                    return;
                }

                // Passes on the cdnUrl reported by the metafile callback rather than reading
                // apiResult.CdnUrl again.
                OnReceiveMetafile(cdnUrl, downPath, config, result.Result, callback);
            });
        }

        /// <summary>
        /// Prepares statistics and progress from the parsed metafile, then starts the download; the
        /// callback is forwarded to DownloadService, which reports the outcome from there.
        /// </summary>
        private static void OnReceiveMetafile(CdnUrl cdnUrl, string downPath, DownloadConfig config, MetafileResponse response, Action<DownloadResult> callback)
        {
            SmartDlLogger.Debug($"Update patch list count is {response.PatchFileCount}");

            // Nothing changed: progress is completed and the caller gets SUCCESS_NO_DIFFERENCE with success
            // true, and no download starts.
            if (response.PatchFileCount == 0)
            {
                ProgressService.Instance.Complete();
                callback?.Invoke(new DownloadResult(ResultCode.SUCCESS_NO_DIFFERENCE, true, Constant.ResultMessage.SUCCESS_NO_DIFF));
                return;
            }

            var patchInfoList = response.PatchInfoList;
            // Incremental is true when the patch list differs in size from the full file count:
            // 100 total files and 12 patches gives true, 100 and 100 gives false.
            StatisticsService.Instance.SetIncremental(response.TotalFileCount != patchInfoList.Count);
            StatisticsService.Instance.SetMetafileName($"{Constants.MetafileName}_{response.PublishDate}");

            // Thread count and the byte and file totals are set before StartDownload so progress
            // has its totals; for compressed sizes 300 and 700 the total is 1000.
            ProgressService.Instance.ThreadCount = ThreadCountSelector.Instance.GetPlatformThreadCount();
            ProgressService.Instance.TotalWillDownloadBytes = patchInfoList.Select(p => p.FileCompSize).Sum();
            ProgressService.Instance.TotalWillDownloadFileCount = patchInfoList.Count;
            // Guards a nonzero PatchFileCount alongside an empty patch list; progress is completed
            // here, yet the download below is still started.
            if (ProgressService.Instance.TotalWillDownloadFileCount == 0)
            {
                ProgressService.Instance.Complete();
            }

            // The available space is only logged; nothing here compares it with
            // TotalWillDownloadBytes before downloading.
            NativeManager.GetAvailableDiskSpace(downPath, out long availableDiskSpace);
            SmartDlLogSender.EnqueueDebug(Tag, "Start download", new System.Collections.Generic.Dictionary<string, string>
            {
                [Constants.DebugLogKey.TotalWillDownloadFileCount] = patchInfoList.Count.ToString(),
                [Constants.DebugLogKey.TotalWillDownloadBytes] = ProgressService.Instance.TotalWillDownloadBytes.ToString(),
                [Constants.DebugLogKey.AvailableDiskSpace] = availableDiskSpace.ToString(),
            });

            DownloadService.Instance.StartDownload(cdnUrl, downPath, config, response, callback);
        }
    }
}
