/*
 * Supplies the current time as a float, in whatever unit the implementation uses.
 */
namespace Fenrivia.SmartDownloader.Util {
    interface IClock {
        float CurrentTime { get; }
    }
}
