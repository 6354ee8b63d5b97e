/*
 * Gathers the string constants the downloader shares: the metafile and temporary download
 * directory names, a log endpoint with its app keys, the JSON field names read from API responses,
 * and the keys written into debug and statistics log entries. Nested static classes group the keys
 * by where they are used, and none of them hold state. The two using aliases shorten the attribute
 * and enum that tag log keys with the SDK version they first appear in.
 */
using FromSdkVersion = Fenrivia.SmartDownloader.Attributes.FromSdkVersionAttribute;
using Version = Fenrivia.SmartDownloader.Constant.SdkVersionEnum;

namespace Fenrivia.SmartDownloader
{
    /// <summary>
    /// Only its const members and nested classes are used, because the private constructor below
    /// blocks instantiation even though the class is not static.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// Also used as a prefix for the metafile name sent to statistics, for example
        /// "metafile.json_" followed by the response's PublishDate in ServiceCallbacks.
        /// </summary>
        internal const string MetafileName = "metafile.json";
        internal const string DownloadDirectoryName = "downloads_tmp";
        internal const string LogNCrashUrl = "https://api-logncrash.example";
        internal const string LogNCrashAppkey = "YOUR_LOG_APPKEY";
        internal const string LogNCrashAlphaAppkey = "YOUR_ALPHA_LOG_APPKEY";

        private Constants()
        {
        }

        /// <summary>
        /// Field names looked up in the service-info API response JSON, so each value must match
        /// the server's spelling exactly, including case.
        /// </summary>
        internal static class ApiResponse
        {
            internal const string Header = "header";
            internal const string IsSuccessful = "isSuccessful";
            internal const string ResultCode = "resultCode";
            internal const string ResultMessage = "resultMessage";
            internal const string CdnUrlKey = "cdnUrl";
            internal const string SubCdnUrlKey = "subCdnUrl";
            internal const string RelationKeyKey = "relationKey";
        }

        /// <summary>
        /// Keys of the string dictionaries attached to debug log entries; counts and byte totals
        /// are converted with ToString before being stored under them, as the start-download entry
        /// in ServiceCallbacks does.
        /// </summary>
        internal static class DebugLogKey
        {
            internal const string ElapsedTime = "elapsedTime";
            internal const string TotalPercent = "totalPercent";
            internal const string DownloadPercent = "downloadPercent";
            internal const string RemainDownloadCount = "remainDownloadCount";
            internal const string CompleteDownloadCount = "completeDownloadCount";
            internal const string CompleteUnzipCount = "completeUnzipCount";
            internal const string CurrentThreadStatus = "currentThreadStatus";
            internal const string FailThreadIndex = "failThreadIndex";

            internal const string ResultCode = "resultCode";
            internal const string ErrorMessage = "errorMessage";

            internal const string TxtMetafile = "txtMetafile";
            internal const string Path = "path";
            internal const string MetaFilePatchInfo = "metaFilePatchInfo";

            internal const string Url = "url";
            internal const string StatusCode = "statusCode";
            internal const string DownloadBytes = "downloadBytes";
            internal const string RetryCount = "retryCount";
            internal const string TimeoutInfo = "timeoutInfo";

            internal const string FileName = "fileName";
            internal const string MetafileUrl = "metafileUrl";
            internal const string CdnUrl = "cdnUrl";
            internal const string Result = "result";
            internal const string MetafileResponse = "metafileResponse";
            internal const string WillOccupyBytes = "willOccupyBytes";
            internal const string HasHeader = "hasHeader";
            internal const string ApiResponse = "apiResponse";
            internal const string TotalWillDownloadFileCount = "totalWillDownloadFileCount";
            internal const string TotalWillDownloadBytes = "totalWillDownloadBytes";
            internal const string AvailableDiskSpace = "availableDiskSpace";
        }

        /// <summary>
        /// Gives the incremental flag a third string value besides true and false.
        /// </summary>
        internal static class Incremental
        {
            internal const string True = "true";
            internal const string False = "false";
            internal const string Unknown = "unknown";
        }

        /// <summary>
        /// Field names of statistics log entries; the string value is what gets written, so
        /// renaming a member is harmless but changing a string changes the logged field name.
        /// </summary>
        internal static class LogKey
        {
            internal const string ProjectName = "projectName";
            internal const string ProjectVersion = "projectVersion";
            /// <summary>
            /// Keys tagged with FromSdkVersion V1_5_2 are marked as added from that SDK version;
            /// untagged keys carry no such marker.
            /// </summary>
            [FromSdkVersion(Version.V1_5_2)]
            internal const string LogSource = "logSource";
            internal const string LogVersion = "logVersion";
            internal const string LogLevel = "logLevel";
            internal const string LogType = "logType";
            internal const string SdkVersion = "sdkVersion";
            /// <summary>
            /// Spelled with a lowercase k, unlike ApiResponse.RelationKeyKey's "relationKey", so
            /// the two cannot be merged into one constant.
            /// </summary>
            internal const string RelationKey = "relationkey";
            internal const string ServiceName = "serviceName";
            internal const string MetafileName = "metaFileName";
            internal const string CountryCode = "countryCode";
            /// <summary>
            /// DeviceName and OsType write "device" and "os", shorter than their member names.
            /// </summary>
            internal const string DeviceName = "device";
            internal const string OsType = "os";
            internal const string OsVersion = "osVersion";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string SimCountryCode = "simCountryCode";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string Carrier = "carrier";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string Language = "language";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string Locale = "locale";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string LocalIp = "localIp";
            /// <summary>
            /// DownloadSpeed and TimeSpend write keys prefixed with a type word,
            /// "doubleDownloadSpeed" and "longTimeSpend".
            /// </summary>
            internal const string DownloadSpeed = "doubleDownloadSpeed";
            internal const string TimeSpend = "longTimeSpend";
            /// <summary>
            /// Result writes the key "success", not "result".
            /// </summary>
            internal const string Result = "success";
            internal const string ResultCode = "resultCode";
            internal const string Incremental = "incremental";
            internal const string Body = "body";

            [FromSdkVersion(Version.V1_5_2)]
            internal const string DownloadCountStatus = "downloadCountStatus";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string DownloadRetryStatus = "downloadRetryStatus";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string ThreadCount = "threadCount";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string ErrorMessage = "errorMessage";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string FailFileInfo = "failFileInfo";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string FailFileElapsedTime = "failFileElapsedTime";

            [FromSdkVersion(Version.V1_5_2)]
            internal const string DownloadConfig = "downloadConfig";

            [FromSdkVersion(Version.V1_5_2)]
            internal const string TransactionId = "transactionId";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string InstallationId = "installationId";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string DeviceId = "deviceId";
            [FromSdkVersion(Version.V1_5_2)]
            internal const string UserId = "userId";
        }
    }
}
