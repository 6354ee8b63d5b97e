/*
 * Binary unit conversions with int results, e.g. FromMegaBytes(2) = 2 × 1024 × 1024 = 2,097,152
 * bytes; results fit in int only up to 2047 MB.
 */
namespace Fenrivia.SmartDownloader.Util
{
    internal static class ToByteUtil
    {
        /// <summary>
        /// KBをByteに変換します。
        /// 1024をかけますが、1000ではないので注意してください！
        /// </summary>
        public static int FromKiloBytes(int kb)
        {
            return kb * 1024;
        }

        /// <summary>
        /// MBをByteに変換します。内部的には<seealso cref="FromKiloBytes(int)"/> を使います。
        /// 1024をかけますが、1000ではないので注意してください！
        /// </summary>
        public static int FromMegaBytes(int mb)
        {
            return 1024 * FromKiloBytes(mb);
        }
    }
}
