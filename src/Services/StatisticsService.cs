/*
 * Accumulates one download session's statistics in a JSON object and reports them when the session
 * ends. Initialize resets it per session, callers fill it through the setters as the session
 * advances, and ProgressService supplies counts at send time. Send stamps the outcome and posts
 * the object as a statistics log through LogNCrashSender. On failure it also queues an error log
 * with every field as text plus disk-space figures.
 */
using LitJson;
using System.Collections.Generic;
using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.DeviceInfo;
using Fenrivia.SmartDownloader.DeviceInfo.Native;
using Fenrivia.SmartDownloader.Injection;
using Fenrivia.SmartDownloader.Models.LogNCrash;
using Fenrivia.SmartDownloader.Network;
using Fenrivia.SmartDownloader.Tasks;

namespace Fenrivia.SmartDownloader.Services
{
    [UnityEngine.Scripting.Preserve]
    internal class StatisticsService
    {
        private static readonly string TAG = typeof(StatisticsService).Name;

        /// <summary>
        /// Created by the injector rather than with new, so the AutoWired constructor receives the
        /// registered device-info collector.
        /// </summary>
        public static StatisticsService Instance { get; } = Injector.Instance.Resolve<StatisticsService>();

        public JsonData SmartDlLogInfo => smartDlLogInfo;

        /// <summary>
        /// Both read back keys that the setters write, falling back to empty when not yet set;
        /// LogNCrashSender uses them for logs that lack their own.
        /// </summary>
        public string RelationKey => smartDlLogInfo.ContainsKey("relationkey") ? (string)smartDlLogInfo["relationkey"] : "";
        public string ServiceName => smartDlLogInfo.ContainsKey("serviceName") ? (string)smartDlLogInfo["serviceName"] : string.Empty;

        public PartialElapsedTime PartialElapsedTimeInfo { get; } = new PartialElapsedTime();

        private IDeviceInfoCollector collector;
        private JsonData smartDlLogInfo;

        private string userAppkey;
        private DownloadConfig config;
        private long availableDiskSpace;
        private long willOccupyDiskSpace;

        /// <summary>
        /// The collector is kept for device fields and the country code; Initialize runs here so
        /// the object is ready before the first session.
        /// </summary>
        [AutoWired]
        private StatisticsService(IDeviceInfoCollector collector)
        {
            this.collector = collector;
            Initialize(collector);
        }

        /// <summary>
        /// Clears timings, app key, config and disk figures and replaces the log object, so no
        /// field from an earlier session carries over; incremental stays unknown until
        /// SetIncremental runs.
        /// </summary>
        public void Initialize(IDeviceInfoCollector collector)
        {
            PartialElapsedTimeInfo.Clear();

            userAppkey = string.Empty;
            config = null;

            availableDiskSpace = 0;
            willOccupyDiskSpace = 0;

            smartDlLogInfo = new JsonData
            {
                ["incremental"] = "unknown",
                ["unityVersion"] = UnityEngine.Application.unityVersion,
            };
        }

        public void SetUserAppkey(string appkey)
        {
            userAppkey = appkey;
        }

        public void SetUserRelationKey(string relationKey)
        {
            smartDlLogInfo["relationkey"] = relationKey;
        }

        public void SetServiceName(string serviceName)
        {
            smartDlLogInfo["serviceName"] = serviceName;
        }

        public void SetMetafileName(string metafileName)
        {
            smartDlLogInfo["metaFileName"] = metafileName;
        }

        public void SetDownloadSpeed(float downloadSpeed)
        {
            // Widened to double for the JSON value; the key name matches that type.
            smartDlLogInfo["doubleDownloadSpeed"] = (double)downloadSpeed;
        }

        public void SetElapsedTime(long elapsedTime)
        {
            smartDlLogInfo["longTimeSpend"] = elapsedTime;
        }

        public void SetIncremental(bool incremental)
        {
            smartDlLogInfo["incremental"] = incremental ? "true" : "false";
        }

        public void SetDownloadConfig(DownloadConfig config)
        {
            this.config = config;

            // The config is kept for Send's endpoint and app key, and its text form is logged.
            smartDlLogInfo["downloadConfig"] = config.ToString();
            smartDlLogInfo["requestFileStatus"] = config.SpecifyFileStatus;
        }

        public void SetStartDownloadInfo(string downPath, long willOccupyDiskSpace)
        {
            // Queries free space at the target path now, so the figure reflects the start of the
            // download.
            NativeManager.GetAvailableDiskSpace(downPath, out availableDiskSpace);
            this.willOccupyDiskSpace = willOccupyDiskSpace;
        }

        public void SetFailInfo(DownloadFailFileInfo failFileInfo)
        {
            DownloadFileInfo downFileInfo = failFileInfo.DownInfo;
            var failTime = failFileInfo.FailTime - failFileInfo.DownInfo.StartTime; // 실패 시간 계산

            smartDlLogInfo["failFileInfo"] = downFileInfo.ToString();
            // Stored as text with a unit; e.g. a 1.5-second gap gives "1500 ms".
            smartDlLogInfo["failFileElapsedTime"] = string.Format("{0} ms", failTime.TotalMilliseconds);
        }

        public void SetErrorMessage(string errorMessage)
        {
            smartDlLogInfo["errorMessage"] = errorMessage;
        }

        public void Send(DownloadResult result, System.Action onComplete)
        {
            // Only ResultCode.SUCCESS counts as success here; every other code takes the failure
            // branches below.
            bool isSuccess = result.Code == ResultCode.SUCCESS;

            smartDlLogInfo["success"] = isSuccess;
            // The numeric enum value is sent as a string.
            smartDlLogInfo["resultCode"] = ((int)result.Code).ToString();
            smartDlLogInfo["partialElapsedTimeStatus"] = PartialElapsedTimeInfo.ToString();

            // A speed from an earlier point would be misleading on a failed run, so it is dropped
            // (LitJson's Remove throws for a key that is not there).
            if (!isSuccess && smartDlLogInfo.ContainsKey("doubleDownloadSpeed"))
            {
                smartDlLogInfo.Remove("doubleDownloadSpeed");
            }

            smartDlLogInfo["downloadCountStatus"] = DownloadCountStatus;
            smartDlLogInfo["downloadRetryStatus"] = DownloadRetryStatus;
            smartDlLogInfo["threadCount"] = ProgressService.Instance.ThreadCount;

            // When the API never supplied a relation key, the app key is used instead so the field
            // is present.
            if (!smartDlLogInfo.ContainsKey("relationkey") && userAppkey != null)
            {
                smartDlLogInfo["relationkey"] = userAppkey;
            }

            string appkey = "YOUR_LOG_APPKEY";
            string logNCrashUrl = Constant.Constants.LOG_N_CRASH_URL;
            // Endpoint and app key come from the session's config; before SetDownloadConfig has
            // run, the constant URL and the literal default are used.
            if (config != null)
            {
                appkey = config.LogNCrashStatAppkey;
                logNCrashUrl = config.LogNCrashUrl;
            }

            var reporter = new LogNCrashSender(appkey, collector, logNCrashUrl);
            string body = CreateLogBody(result);
            // Level NOTHING makes LogNCrashSender leave logLevel out of statistics logs.
            var log = new LogObject(logType: LogNCrashLogType.STATISTICS)
            {
                Level = LogNCrashLogLevel.NOTHING,
                Body = body,
                CustomFields = smartDlLogInfo
            };

            // onComplete rides on the post, so the caller's teardown waits for the statistics
            // request to finish.
            reporter.SendAsync(log, onComplete);

            // Failures are also queued through SmartDlLogSender, flattened to strings with the
            // disk-space summary added.
            if (!isSuccess)
            {
                var errorEssential = new Dictionary<string, string>();
                foreach (string key in smartDlLogInfo.Keys)
                {
                    errorEssential[key] = smartDlLogInfo[key].ToString();
                }

                errorEssential.Add("diskSpaceStatus", DiskStatus);

                SmartDlLogSender.EnqueueErrorLog(TAG, body, null, errorEssential);
            }
        }

        /// <summary>
        /// Builds a bracketed one-line summary, e.g.
        /// "[Success][Code:SUCCESS][Country:..][RetryCount:2]"; failures add the result message
        /// after the code.
        /// </summary>
        private string CreateLogBody(DownloadResult result)
        {
            if (result.Code == ResultCode.SUCCESS)
            {
                return "[Success]" +
                    "[Code:" + result.Code.ToString() + "]" +
                    "[Country:" + collector.CountryCode + "]" +
                    $"[RetryCount:{ProgressService.Instance.TotalRetryCount}]";
            }

            return "[Fail]" +
                "[Code:" + result.Code.ToString() + "]" +
                "[Message:" + result.Message + "]" +
                "[Country:" + collector.CountryCode + "]" +
                $"[RetryCount:{ProgressService.Instance.TotalRetryCount}]";
        }

        /// <summary>
        /// Reads as e.g. "CompleteDownload:7 / Total:10", taken from the live progress counters.
        /// </summary>
        private string DownloadCountStatus
        {
            get
            {
                return $"CompleteDownload:{ProgressService.Instance.CompletedFileCount}" +
                    $" / Total:{ProgressService.Instance.TotalWillDownloadFileCount}";
            }
        }

        /// <summary>
        /// Splits retries by cause (connect timeout, read timeout and everything else), then gives
        /// the overall total.
        /// </summary>
        private string DownloadRetryStatus
        {
            get
            {
                return $"ConnectTimeout:{ProgressService.Instance.TotalConnectTimeoutRetryCount}, " +
                    $"ReadTimeout:{ProgressService.Instance.TotalReadTimeoutRetryCount}, " +
                    $"Other:{ProgressService.Instance.TotalNotTimeoutRetryCount}" +
                    $" / Total:{ProgressService.Instance.TotalRetryCount}";
            }
        }

        /// <summary>
        /// Added only to failure logs, to compare free space with what the download would need.
        /// </summary>
        private string DiskStatus
        {
            get
            {
                return $"AvailableDiskSpace:{availableDiskSpace} / " +
                    $"WillOccupyDiskSpace:{willOccupyDiskSpace}, " +
                    $"TotalWillDownloadBytes:{ProgressService.Instance.TotalWillDownloadBytes}";
            }
        }
    }
}
