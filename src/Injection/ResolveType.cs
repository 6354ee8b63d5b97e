/*
 * Lifetime of a registered type: ALWAYS_NEW builds a new object on every resolve, and SINGLETON
 * reuses the first object.
 */
namespace Fenrivia.SmartDownloader.Injection {
    internal enum ResolveType {
        ALWAYS_NEW = 0,
        SINGLETON = 1,
    }
}
