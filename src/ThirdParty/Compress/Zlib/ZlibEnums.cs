/*
 * Enums for the zlib compressor and decompressor. All use implicit ordinals starting at 0 except
 * ZlibStreamFlavor, whose three members are set to explicit consecutive values.
 */
namespace Fenrivia.SmartDownloader.ThirdParty.Compress.Zlib {
    enum BlockState {
        NeedMore = 0,
        BlockDone,
        FinishStarted,
        FinishDone
    }
    
    enum CompressionMode {
        Compress = 0,
        Decompress
    }

    enum CompressionStrategy {
        Default = 0,
        Filtered,
        HuffmanOnly
    }

    enum DeflateFlavor {
        Store = 0,
        Fast,
        Slow
    }
    
    enum FlushType {
        None = 0,
        Partial,
        Sync,
        Full,
        Finish
    }

    enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
