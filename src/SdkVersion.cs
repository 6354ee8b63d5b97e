/*
 * Version as a four-part dotted string; being const, it is copied into callers at compile time.
 */
namespace Fenrivia.SmartDownloader {
    public static class SdkVersion {
        public const string VERSION = "1.7.0.0";
    }
}
