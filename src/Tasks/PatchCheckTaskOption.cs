/*
 * Three options with values 0 to 2, not a flag set, so they cannot be combined.
 */
namespace Fenrivia.SmartDownloader.Tasks {
    enum PatchCheckTaskOption {
        DEFAULT = 0,
        COMPARE_WITH_STREAMING_ASSETS = 1,
        COMPARE_WITH_STREAMING_ASSETS_ON_ANDROID = 2
    }
}
