/*
 * JSON reader states with implicit ordinals, InArray 0 through Value 4.
 */
namespace Fenrivia.SmartDownloader.ThirdParty.Json {
    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
