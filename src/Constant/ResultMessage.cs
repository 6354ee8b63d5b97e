/*
 * Builds the result strings the downloader reports. The fixed success and failure texts are built
 * once as static fields, and the helper methods format failures that carry a cause, such as a
 * server code, an exception message or an HTTP status. Every string goes through the nested
 * Builder, so successes start with "(Success) " and failures with "(Fail)(CATEGORY) ", where
 * CATEGORY is the ResultCategory member name, and an optional cause follows in parentheses at the
 * end.
 */
namespace Fenrivia.SmartDownloader.Constant
{
    internal static class ResultMessage
    {
        public static readonly string SUCCESS = Builder.Success("Success to download");
        public static readonly string SUCCESS_NO_DIFF = Builder.Success("Success to download(No difference)");
        public static readonly string SUCCESS_DOWNLOAD_INFO_CHECKED = Builder.Success("Download info checked");

        public static readonly string USER_CANCEL = Builder.Fail(ResultCategory.USER, "Cancel download");
        public static readonly string ALREADY_DOWNLOADING = Builder.Fail(ResultCategory.USER, "Already downloading");

        public static readonly string INVALID_RESPONSE_API = Builder.Fail(ResultCategory.API, "API response is invalid");
        public static readonly string INVALID_JSON_FORMAT_RESPONSE_API = Builder.Fail(ResultCategory.API, "Response invalid Json format");
        public static readonly string RESPONSE_API_NO_HEADER = Builder.Fail(ResultCategory.API, "Fail to request API : header is nothing");

        public static readonly string METAFILE_PARSE_ERROR = Builder.Fail(ResultCategory.METAFILE, "Fail to parse metafile");
        public static readonly string PATCH_CHECK_ERROR = Builder.Fail(ResultCategory.METAFILE, "Fail to check files whether need to update");

        public static readonly string ANDROID_STREAMING_ASSETS_INITIALIZE_ERROR = Builder.Fail(ResultCategory.METAFILE, "Fail to initialize to android streaming assets info");

        public static readonly string NO_ENOUGH_DISK_SPACE = Builder.Fail(ResultCategory.FILE_IO, "Fail to download because of not available space");
        public static readonly string NO_ACCESS_DIRECTORY = Builder.Fail(ResultCategory.FILE_IO, "Can't access directory because of permission");

        public static readonly string TIMEOUT = Builder.Fail(ResultCategory.NETWORK, "Fail to request because of timeout");

        public static string ApiResultCodeMessage(int code, string serverMessage)
        {
            // The int is cast without a range check, so a code that no ApiResultCode member
            // defines still reaches the switch and falls through to the default branch.
            ApiResultCode resultCode = (ApiResultCode)code;
            string message;
            // Success returns early with a bare "Success", without the Builder prefix that every
            // other result carries.
            if (resultCode == ApiResultCode.SUCCESS)
            {
                return "Success";
            }

            switch (resultCode)
            {
                case ApiResultCode.APPKEY_VERIFY_FAILURE:
                    message = "Fail to verify appkey";
                    break;
                case ApiResultCode.NOT_EXIST_SERVICE:
                    message = "Fail to found service";
                    break;
                case ApiResultCode.NOT_EXIST_DATA:
                    // For missing data the server's own message is shown; if that message is null,
                    // the string concatenation in Builder leaves the message part empty.
                    message = serverMessage;
                    break;
                // These server-side failures all share one generic text, and the numeric code
                // appended below still tells them apart.
                case ApiResultCode.SHUTDOWN_ALREADY_EXECUTING:
                case ApiResultCode.SHUTDOWN_NOT_ENABLE:
                case ApiResultCode.SHUTDOWN_NOT_AUTHENTICATE:
                case ApiResultCode.SESSION_EXPIRED:
                case ApiResultCode.DB_ERROR:
                case ApiResultCode.NOT_EXIST_TOKEN:
                case ApiResultCode.SERVICE_STATE_ERROR:
                case ApiResultCode.OBJECT_STORAGE_UPLOAD_ERROR:
                case ApiResultCode.REGISTER_PUBLISH_JOB_ERROR:
                case ApiResultCode.SERVICE_INACTIVATED:
                case ApiResultCode.TC_CDN_PURGE_ERROR:
                case ApiResultCode.MODULE_UNDEFINED:
                case ApiResultCode.ERROR_WRONG_PATH:
                case ApiResultCode.DUPLICATED_ERROR:
                case ApiResultCode.INVALID_PARAM:
                case ApiResultCode.REQUEST_TIMEOUT:
                case ApiResultCode.RESOURCE_STILL_IN_USE:
                case ApiResultCode.SYSTEM_ERROR:
                    message = "Fail to request to server, because of server internal error";
                    break;
                default:
                    message = "Unknown error";
                    break;
            }

            // The raw code becomes the cause, so APPKEY_VERIFY_FAILURE yields "(Fail)(API) Fail to
            // verify appkey (N)", where N is the integer that was passed in.
            return Builder.Fail(ResultCategory.API, message, code.ToString());
        }

        public static string ResponseApiError(string cause)
        {
            return Builder.Fail(ResultCategory.API, "Fail to request API", cause);
        }

        public static string MetafileDownloadError(string cause)
        {
            return Builder.Fail(ResultCategory.METAFILE, "Fail to download metafile", cause);
        }

        public static string CrcError(System.Exception exception)
        {
            // A null exception is accepted, and the cause then reads "cause is undefined" instead
            // of a message.
            return Builder.Fail(ResultCategory.METAFILE, "Fail to check downloaded files", exception?.Message);
        }

        public static string FileError(System.Exception exception)
        {
            return Builder.Fail(ResultCategory.FILE_IO, "Fail to control file system", exception?.Message);
        }

        public static string CheckDiskSpaceError(string cause)
        {
            return Builder.Fail(ResultCategory.FILE_IO, "Fail to check available free disk", cause);
        }

        public static string DownloadNetworkError(string cause)
        {
            return Builder.Fail(ResultCategory.NETWORK, "Download failed", cause);
        }

        public static string HttpError(int statusCode)
        {
            // For example, 404 gives "(Fail)(NETWORK) HTTP Status Code is not success (404)".
            return Builder.Fail(ResultCategory.NETWORK, "HTTP Status Code is not success", statusCode.ToString());
        }

        /// <summary>
        /// This is the one place where the prefix format is defined. Changing it changes the static
        /// fields, which are built when the type is initialized, and the output of every helper.
        /// </summary>
        private static class Builder
        {
            public static string Success(string message)
            {
                return "(Success) " + message;
            }

            public static string Fail(ResultCategory category, string message)
            {
                return "(Fail)(" + category.ToString() + ") " + message;
            }

            public static string Fail(ResultCategory category, string message, string innerCause)
            {
                // A null inner cause is replaced by "cause is undefined", so this overload always
                // ends with a parenthesized cause.
                return "(Fail)(" + category.ToString() + ") " + message +
                       " (" + (innerCause ?? "cause is undefined") + ")";
            }
        }
    }
}
