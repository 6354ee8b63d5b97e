using System;

namespace Fenrivia.SmartDownloader
{
    /// <summary>
    /// Option for checks whether object is need to update or not.
    /// </summary>
    [Flags]
    [Obsolete]
    public enum PatchCheckOption
    {
        /// <summary>
        /// NONE is kept as an alias of DEFAULT, so both are zero.
        /// </summary>
        [Obsolete] NONE = DEFAULT,
        DEFAULT = 0,
        /// <summary>
        /// Flags combine with bitwise OR; values are bits 0, 10 and 11.
        /// </summary>
        COMPARE_WITH_STREAMING_ASSETS = 1 << 0,
        CHECK_LIST_WITH_SAVED_DATA = 1 << 10,
        /// <summary>
        /// Includes the saved-data bit, so a test for CHECK_LIST_WITH_SAVED_DATA also matches this
        /// value.
        /// </summary>
        CHECK_LIST_WITH_SAVED_DATA_AND_LOCAL_SCAN = CHECK_LIST_WITH_SAVED_DATA | (1 << 11),
    }

    /// <summary>
    /// The compare type that replaces the obsolete flag enum; one value is chosen, not combined.
    /// </summary>
    public enum PatchCompareType
    {
        INTERGRITY = 0,
        SAVED_INFORMATION = 1,
        SAVED_INFORMATION_AND_SIMPLE_FILE_SCAN = 2,
    }
}
