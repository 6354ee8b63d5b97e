/*
 * Severity levels in ascending order, with NOTHING as 0 and ERROR as 4.
 */
namespace Fenrivia.SmartDownloader.Models.LogNCrash {
    enum LogNCrashLogLevel {
        NOTHING = 0,
        DEBUG,
        INFO,
        WARN,
        ERROR,
    }
}
