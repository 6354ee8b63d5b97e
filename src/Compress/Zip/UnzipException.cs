/*
 * Exception type for ZIP parsing and extraction failures, with factory properties for the fixed
 * parse errors and a constructor that wraps any other error under a fixed message.
 */
using System;

namespace Fenrivia.SmartDownloader.Compress.Zip
{
    class UnzipException : Exception
    {
        private const string InnerExceptionMessage = "Raise exception because inner exception";

        /// <summary>
        /// Each read of these properties builds a new instance, so no exception object is shared
        /// between throws.
        /// </summary>
        internal static UnzipException EndCentralDirectoryParsingException =>
        new UnzipException("Fail to parse zip file metadata(End Of Central Directory)");

        internal static UnzipException CentralDirectoryParsingException =>
         new UnzipException("Fail to parse zip entry metadata(Central Directory))");

        internal static UnzipException LocalFileParsingException =>
            new UnzipException("Fail to parse zip entry(Local File)");

        internal static UnzipException NoDeflateException =>
            new UnzipException("Zip entry doesn't use defalte algorithm");

        public UnzipException(string message) : base(message)
        {
        }

        /// <summary>
        /// ZipFile.ExtractToDirectory uses this to wrap any failure, keeping the original as
        /// InnerException under the fixed message.
        /// </summary>
        public UnzipException(Exception innerException) : base(
            InnerExceptionMessage,
            innerException)
        {
        }

        public UnzipException(string message, Exception innerException) : base(
            message,
            innerException)
        {
        }
    }
}
