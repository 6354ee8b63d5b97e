/*
 * Enumerations for zlib-style streams: direction, stream container format, the state a compression
 * block step reports, flush kinds, and compression strategy and speed choices.
 */
namespace Fenrivia.SmartDownloader.Compress.Zlib
{
    enum CompressionMode
    {
        Compress,
        Decompress
    }

    enum ZlibStreamFlavor
    {
        ZLIB = 1950,
        DEFLATE = 1951,
        GZIP = 1952
    }

    enum BlockState
    {
        /// <summary>
        /// NeedMore is pinned to 0, and the members after it follow as 1 to 3.
        /// </summary>
        NeedMore = 0,
        BlockDone,
        FinishStarted,
        FinishDone
    }

    enum FlushType
    {
        None,
        Partial,
        Sync,
        Full,
        Finish
    }

    enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2
    }

    enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }

}
