/*
 * Two record kinds with explicit values: STATISTICS is 0 and LOG is 1.
 */
namespace Fenrivia.SmartDownloader.Models.LogNCrash {
    enum LogNCrashLogType {
        STATISTICS = 0,
        LOG = 1
    }
}
