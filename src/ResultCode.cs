/*
 * Public result codes grouped by sign and hundreds band: zero or positive means success, and small
 * negatives are user or state outcomes. The -1xx, -2xx and -3xx bands cover API and metafile, file
 * system, and network failures.
 */
using System;

namespace Fenrivia.SmartDownloader {
    /// <summary>
    /// Code summary for SmartDlResult.
    /// </summary>
    public enum ResultCode
    {
        /// <summary>
        /// UNKNOWN (-1) belongs to no band.
        /// </summary>
        UNKNOWN = -1,

        SUCCESS = 0,
        SUCCESS_NO_DIFFERENCE = 1,

        USER_CANCEL = -9,
        ALREADY_DOWNLOADING = -8,

        ERROR_REQUEST_API = -199,
        ERROR_WRONG_REQUEST_API = -198,
        ERROR_METAFILE_PARSE = -197,
        ERROR_PATCH_CHECK = -196,
        [Attributes.FromSdkVersion(Constant.SdkVersionEnum.V1_5_2)]
        ERROR_METAFILE_DOWNLOAD = -195,
        [Attributes.FromSdkVersion(Constant.SdkVersionEnum.V1_5_2)]
        ERROR_RESPONSE_API = -194,
        [Attributes.FromSdkVersion(Constant.SdkVersionEnum.V1_5_4)]
        ERROR_EMPTY_FILE_LIST = -193,
        /// <summary>
        /// -149 still falls in the -1xx band, although it stands apart from the -19x run.
        /// </summary>
        [Attributes.FromSdkVersion(Constant.SdkVersionEnum.V1_6_0)]
        ERROR_CHANGE_METAFILE = -149,

        ERROR_FILE_INITIALIZE = -299,
        ERROR_FILE_READ = -298,
        ERROR_FILE_WRITE = -297,
        [Obsolete]
        ERROR_UNZIP = -296,
        ERROR_ENOUGH_DISK_SPACE = -295,
        ERROR_NOT_ACCESS_DIRECTORY = -294,
        ERROR_CHECK_DISK_SPACE = -293,

        ERROR_SOCKET_CONNECT = -399,
        ERROR_SOCKET_TIMEOUT = -398,
        ERROR_HTTP_STATUS_CODE = -397,
        [Attributes.FromSdkVersion(Constant.SdkVersionEnum.V1_5_2)]
        ERROR_SOCKET_CONNECT_TIMEOUT = -396,
        [Attributes.FromSdkVersion(Constant.SdkVersionEnum.V1_5_2)]
        ERROR_RAW_SOCKET = -395,
    }
}
