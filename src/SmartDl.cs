/*
 * Static entry point for the downloader. Each public call that takes an app key, service name and
 * download path rejects null or empty values with ArgumentException before any work, registers the
 * config with DownloaderInjectModule, and hands the request to SmartDlService, relaying its result
 * to the callback. The parameterless StartDownload continues a run prepared by CheckDownload.
 * Progress reads live counters from ProgressService into one reused ProgressInfo.
 */
using Fenrivia.SmartDownloader.Services;

namespace Fenrivia.SmartDownloader
{
    public static class SmartDl
    {
        /// <summary>
        /// Signature of the callbacks that receive a DownloadResult from SmartDlService.
        /// </summary>
        public delegate void OnComplete(DownloadResult result);

        /// <summary>
        /// Created lazily by Progress and reused, so every read returns the same object.
        /// </summary>
        private static ProgressInfo progressInfo;

        public static void CheckDownload(string appkey, string serviceName, string downPath, OnComplete callback)
        {
            // Uses the shared DownloadConfig.Default, including any specify paths already added to
            // it.
            CheckDownload(appkey, serviceName, downPath, DownloadConfig.Default, callback);
        }

        public static void CheckDownload(string appkey, string serviceName, string downPath, DownloadConfig config,
            OnComplete callback)
        {
            if (string.IsNullOrEmpty(appkey))
            {
                throw new System.ArgumentException("appkey MUST not null or empty!");
            }

            if (string.IsNullOrEmpty(serviceName))
            {
                throw new System.ArgumentException("serviceName MUST not null or empty!");
            }

            if (string.IsNullOrEmpty(downPath))
            {
                throw new System.ArgumentException("downPath MUST not null or empty!");
            }


            // Done only after validation, so a rejected call registers nothing.
            DownloaderInjectModule.Instance.Register(config);

            SmartDlService.Instance.CheckDownload(appkey, serviceName, downPath, config,
                result =>
                {
                    // The null-conditional call lets callers pass a null callback.
                    callback?.Invoke(result);
                });
        }

        /// <summary>
        /// CheckDownload後にStartDownloadを呼びます
        /// </summary>
        public static void StartDownload(OnComplete callback)
        {
            SmartDlService.Instance.StartDownload(result =>
            {
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// メタファイルを取得後、Downloadを開始します
        /// </summary>
        public static void StartDownload(string appkey, string serviceName, string downPath, OnComplete callback)
        {
            StartDownload(appkey, serviceName, downPath, DownloadConfig.Default, callback);
        }

        public static void StartDownload(string appkey, string serviceName, string downPath,
            DownloadConfig config, OnComplete callback)
        {
            if (string.IsNullOrEmpty(appkey))
            {
                throw new System.ArgumentException("appkey MUST not null or empty!");
            }

            if (string.IsNullOrEmpty(serviceName))
            {
                throw new System.ArgumentException("serviceName MUST not null or empty!");
            }

            if (string.IsNullOrEmpty(downPath))
            {
                throw new System.ArgumentException("downPath MUST not null or empty!");
            }
            
            DownloaderInjectModule.Instance.Register(config);

            SmartDlService.Instance.StartDownload(appkey, serviceName, downPath, config,
                result =>
                {
                    callback?.Invoke(result);
                });
        }

        // ユーザーIDを設定する。
        public static void SetUserId(string userId)
        {
            Network.UserId.SetUserId(userId);
        }

        public static void StopDownload()
        {
            SmartDlService.Instance.StopDownload();
        }

        /// <summary>
        /// Each read copies the current ProgressService values into the same ProgressInfo, so a
        /// reference kept by a caller changes on the next read; byte and file counts are cast to
        /// long and uint here.
        /// </summary>
        public static ProgressInfo Progress
        {
            get
            {
                if (progressInfo == null)
                {
                    progressInfo = new ProgressInfo();
                }

                ProgressService service = ProgressService.Instance;

                progressInfo.FileMap = service.FileDownInfoMap;
                progressInfo.Percentage = service.TotalDownloadPercent;
                progressInfo.Speed = service.TotalDownloadSpeed;
                progressInfo.DownloadedBytes = (long)service.CurrentDownloadedBytes;
                progressInfo.CompletedFileCount = (uint)service.CompletedFileCount;
                progressInfo.TotalFileBytes = service.TotalWillDownloadBytes;
                progressInfo.TotalFileCount = (uint)service.TotalWillDownloadFileCount;
                progressInfo.IsCompleted = service.IsCompleted;

                return progressInfo;
            }
        }

        /// <summary>
        /// Authenticates through SmartDlApiService with DownloadConfig.Default, then requests the
        /// metafile from the returned CdnUrl; reports true only when both steps succeed and the
        /// metafile result lists no patch entries.
        /// </summary>
        private static void VerifyDownloadList(string appkey, string serviceName, string downPath, System.Action<bool> callback)
        {
            SmartDlApiService.Instance.RequestApi(appkey, serviceName, DownloadConfig.Default,
                result =>
                {
                    if (!result.IsSuccess)
                    {
                        // An authentication failure ends the check with false and skips the
                        // metafile request.
                        SmartDlLogger.Developer(() =>
                            $"Fail to authenticate : {result?.Message}");
                        callback?.Invoke(false);
                        return;
                    }

                    var metafileService = new MetafileService(result.Result.CdnUrl, downPath,
                        DownloadConfig.Default);
                    metafileService.RequestDownloadMetafile((r, url) =>
                    {
                        // The && stops before r.Result is read when the request failed.
                        var isSuccess = r.IsSuccess && r.Result.PatchInfoList.Count == 0;
                        SmartDlLogger.Developer(() => $"Verify[{isSuccess}]" +
                         $" PatchCount[{r?.Result?.PatchInfoList.Count}]" +
                         $" Total[{r?.Result?.TotalFileCount}]");
                        callback?.Invoke(isSuccess);
                    });
                });
        }
    }
}
