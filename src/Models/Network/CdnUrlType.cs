/*
 * Small network enums: which CDN address is used (MAIN 0, SUB 1), a fail-over kind with a single
 * member, and the outcome codes an update step reports, where UNKNOWN 0 is the default value.
 */
namespace Fenrivia.SmartDownloader.Models.Network {
    internal enum CdnUrlType {
        MAIN = 0,
        SUB = 1,
    }

    internal enum CdnUrlFailOverType {
        TIKTOK = 0,
    };

    internal enum DownloadUpdateResultCode {
        UNKNOWN = 0,
        DOWNLOADING_AND_RECEIVED = 1,
        DOWNLOADING_AND_NOT_RECEIVED = 2,
        DOWNLOADING_AND_RESEND = 3,
        COMPLETE = 4,
        ERROR = 5,
    }
}
