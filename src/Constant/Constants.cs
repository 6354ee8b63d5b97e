/*
 * Holds the compile-time strings and small enums shared across the downloader: keys read from API
 * responses, keys written into debug and statistics log records, the log service endpoint and app
 * keys, readable result messages, and enums that classify results, timed stages and SDK versions.
 * Everything is const or an enum, so values are copied into callers at compile time and there is
 * no state or call order to respect. The key strings are matched or emitted literally, so their
 * exact spelling and case matter more than the C# names beside them.
 */
namespace Fenrivia.SmartDownloader.Constant {
    internal static class Constants {

        /// <summary>
        /// Bare file name with no directory part, so any path built from it has to supply the
        /// folder itself.
        /// </summary>
        public const string METAFILE_NAME = "metafile.json";
        /// <summary>
        /// Absolute HTTPS base address of the log collection service; being const, it cannot be
        /// changed at runtime.
        /// </summary>
        public const string LOG_N_CRASH_URL = "https://api-logncrash.cloud.fenrivia.com";

        /// <summary>
        /// JSON member names looked up in server responses: the first group covers the header,
        /// success flag, result code and message, the second the main and sub CDN addresses and
        /// three relation keys. The strings must match the response text exactly.
        /// </summary>
        internal static class ApiResponse {
            public const string HEADER = "header";
            public const string IS_SUCCESSFUL = "isSuccessful";
            public const string RESULT_CODE = "resultCode";
            public const string RESULT_MESSAGE = "resultMessage";
            
            public const string CDN_URL_KEY = "cdnUrl";
            public const string SUB_CDN_URL_KEY = "subCdnUrl";
            public const string RELATION_KEY_KEY = "relationKey";
            public const string STATISTICS_RELATION_KEY_KEY = "statisticsRelationKey";
            public const string SYSTEM_LOG_RELATION_KEY = "systemLogRelationKey";
        }

        /// <summary>
        /// Keys for debug log entries; some share text with LogKey (resultCode, errorMessage) but
        /// the two sets are independent. The text sometimes differs from the constant name, for
        /// example DOWNLOAD_SETTING is downloadType and AVAILABLE_DISK_SPACE starts with a capital
        /// letter.
        /// </summary>
        internal static class DebugLogKey
        {
            public const string RESULT = "result";
            public const string RESULT_CODE = "resultCode";
            public const string ERROR_MESSAGE = "errorMessage";
            public const string STATUS_CODE = "statusCode";
            public const string PATH = "path";
            public const string URL = "url";
            public const string HAS_HEADER = "hasHeader";
            public const string API_RESPONSE = "apiResponse";
            public const string ELAPSED_TIME = "elapsedTime";
            public const string TOTAL_PERCENT = "totalPercent";
            public const string DOWNLOAD_PERCENT = "downloadPercent";
            public const string REMAIN_DOWNLOAD_COUNT = "remainDownloadCount";
            public const string COMPLETE_DOWNLOAD_COUNT = "completeDownloadCount";
            public const string CURRENT_THREAD_STATUS = "currentThreadStatus";
            public const string FAIL_THREAD_INDEX = "failThreadIndex";
            public const string DOWNLOAD_BYTES = "downloadBytes";
            public const string RETRY_COUNT = "retryCount";
            public const string TIMEOUT_INFO = "timeoutInfo";
            public const string FILE_NAME = "fileName";
            public const string TXT_METAFILE = "txtMetafile";
            public const string METAFILE_RESPONSE = "metafileResponse";
            public const string METAFILE_PATCH_INFO = "metaFilePatchInfo";
            public const string METAFILE_URL = "metafileUrl";
            public const string CDN_URL = "cdnUrl";
            public const string WILL_OCCUPY_BYTES = "willOccupyBytes";
            public const string AVAILABLE_DISK_SPACE = "AvailableDiskSpace";
            public const string DOWNLOAD_SETTING = "downloadType";
        }

        /// <summary>
        /// String forms of a three-state flag rather than a bool, so that a value other than true
        /// or false can be written.
        /// </summary>
        internal static class Incremental
        {
            public const string TRUE = "true";
            public const string FALSE = "false";
            public const string UNKNOWN = "unknown";
        }

        /// <summary>
        /// Keys for log and statistics records. A member tagged FromSdkVersion carries the
        /// SdkVersionEnum value it is associated with, and untagged members carry no such marker.
        /// The text is literal: RELATION_KEY is lowercase relationkey, RESULT is success, and
        /// DOWNLOAD_SPEED and TIME_SPEND have type prefixes in their text.
        /// </summary>
        internal static class LogKey
        {
            public const string PROJECT_NAME = "projectName";
            public const string PROJECT_VERSION = "projectVersion";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string LOG_SOURCE = "logSource";
            public const string LOG_VERSION = "logVersion";
            public const string LOG_LEVEL = "logLevel";
            public const string LOG_TYPE = "logType";
            public const string SDK_VERSION = "sdkVersion";
            public const string RELATION_KEY = "relationkey";
            public const string SERVICE_NAME = "serviceName";
            public const string METAFILE_NAME = "metaFileName";
            public const string COUNTRY_CODE = "countryCode";
            public const string DEVICE_NAME = "device";
            public const string OS_TYPE = "os";
            public const string OS_VERSION = "osVersion";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string SIM_COUNTRY_CODE = "simCountryCode";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string CARRIER = "carrier";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string LANGUAGE = "language";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string LOCALE = "locale";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string LOCAL_IP = "localIp";
            public const string DOWNLOAD_SPEED = "doubleDownloadSpeed";
            public const string TIME_SPEND = "longTimeSpend";
            public const string RESULT = "success";
            public const string RESULT_CODE = "resultCode";
            public const string INCREMENTAL = "incremental";
            public const string BODY = "body";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string DOWNLOAD_COUNT_STATUS = "downloadCountStatus";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string DOWNLOAD_RETRY_STATUS = "downloadRetryStatus";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string THREAD_COUNT = "threadCount";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string ERROR_MESSAGE = "errorMessage";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string FAIL_FILE_INFO = "failFileInfo";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string FAIL_FILE_ELAPSED_TIME = "failFileElapsedTime";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string DOWNLOAD_CONFIG = "downloadConfig";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string TRANSACTION_ID = "transactionId";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string INSTALLATION_ID = "installationId";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string DEVICE_ID = "deviceId";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_2)] public const string USER_ID = "userId";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_9)] public const string UNITY_VERSION = "unityVersion";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_5_9)] public const string DISK_SPACE_STATUS = "diskSpaceStatus";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_6_6)] public const string REQUEST_FILE_STATUS = "requestFileStatus";
            [Attributes.FromSdkVersion(SdkVersionEnum.V1_6_8)] public const string PARTIAL_ELAPSED_TIME_STATUS = "partialElapsedTimeStatus";
        }

        /// <summary>
        /// Four application keys for the log service: statistics and debug, each with a separate
        /// alpha variant. Only the key text is held here, and nothing in these constants chooses
        /// between them.
        /// </summary>
        internal static class LogNCrash
        {
            public const string STAT_APPKEY = "YOUR_STAT_APPKEY";
            public const string STAT_ALPHA_APPKEY= "YOUR_STAT_ALPHA_APPKEY";
            public const string DEBUG_APPKEY = "YOUR_DEBUG_APPKEY";
            public const string DEBUG_ALPHA_APPKEY = "YOUR_DEBUG_ALPHA_APPKEY";
        }
    }

    /// <summary>
    /// Timed stages with implicit ordinals 0 to 3 in declaration order, for example PARSE_METAFILE
    /// is 2. Reordering the members changes the number each one converts to.
    /// </summary>
    internal enum PartialElapsedTimeType
    {
        SMART_DL_API_REQUEST = 0,
        DOWNLOAD_METAFILE,
        PARSE_METAFILE,
        DOWNLOAD_SERVICE,
    }

    /// <summary>
    /// Broad origin of a result, with ordinals 0 to 4: USER 0, API 1, METAFILE 2, FILE_IO 3,
    /// NETWORK 4.
    /// </summary>
    internal enum ResultCategory
    {
        USER = 0,
        API,
        METAFILE,
        FILE_IO,
        NETWORK,
    }

    /// <summary>
    /// Two-state outcome where Success is 0 and Fail is 1, so default(ResultType) is Success.
    /// </summary>
    internal enum ResultType
    {
        Success = 0,
        Fail,
    }

    /// <summary>
    /// Readable messages that describe outcomes, grouped loosely as success and cancel states, API
    /// failures, metafile and file-system failures, then timeout and network failures.
    /// </summary>
    internal static class ResultString
    {
        public const string SUCCESS_DOWNLOAD = "Success to download";
        public const string SUCCESS_DOWNLOAD_NO_DIFFERENCE = "Success to download(No difference)";
        public const string SUCCESS_DOWNLOAD_INFO_CHECKED = "Download info checked";
        public const string CANCEL_DOWNLOAD = "Cancel download";
        public const string ALREADY_DOWNLOADING = "Already downloading";
        /// <summary>
        /// The API_RESULT_CODE_* strings parallel members of ApiResultCode. DEFAULT_ERROR and
        /// UNKNOWN_ERROR have no matching ApiResultCode member.
        /// </summary>
        public const string API_RESULT_CODE_SUCCESS = "Success";
        public const string API_RESULT_CODE_DEFAULT_ERROR = "Fail to request to server, because of server internal error";
        public const string API_RESULT_CODE_UNKNOWN_ERROR = "Unknown error";
        public const string API_RESULT_CODE_APPKEY_VERIFY_FAILURE = "Fail to verify appkey";
        public const string API_RESULT_CODE_NOT_EXIST_SERVICE = "Fail to found service";
        public const string RESPONSE_API_ERROR = "Fail to request API";
        public const string INVALID_RESPONSE_API = "API response is invalid";
        public const string INVALID_JSON_FORMAT_RESPONSE_API = "Response invalid Json format";
        public const string RESPONSE_API_NO_HEADER = "Fail to request API : header is nothing";
        public const string CRC_ERROR = "Fail to check downloaded files";
        public const string METAFILE_PARSE_ERROR = "Fail to parse metafile";
        public const string METAFILE_DOWNLOAD_ERROR = "Fail to download metafile";
        public const string PATCH_CHECK_ERROR = "Fail to check files whether need to update";
        public const string ANDROID_STREAMING_ASSETS_INITIALIZE_ERROR = "Fail to initialize to android streaming assets info";
        public const string FILE_IO_ERROR = "Fail to control file system";
        public const string NO_ENOUGH_DISK_SPACE = "Fail to download because of not available space";
        public const string NO_ACCESS_DIRECTORY = "Can't access directory because of permission";
        public const string CHECK_DISK_SPACE_ERROR = "Fail to check available free disk";
        public const string TIMEOUT_ERROR = "Fail to request because of timeout";
        public const string DOWNLOAD_NETWORK_ERROR = "Download failed";
        public const string HTTP_STATUS_CODE_ERROR = "HTTP Status Code is not success";
        public const string UNDEFINED_CAUSE = "cause is undefined";
    }

    /// <summary>
    /// Ordinals rise with the version in the name, V1_5_2 being 0 and V1_6_8 being 5, so comparing
    /// members numerically orders them by version. Inserting a member shifts the ordinals of every
    /// member after it.
    /// </summary>
    internal enum SdkVersionEnum {
        V1_5_2 = 0,
        V1_5_4,
        V1_5_9,
        V1_6_0,
        V1_6_6,
        V1_6_8
    }
}
