/*
 * Exception for ZIP parsing and extraction failures, with a fixed message when it only wraps
 * another exception.
 */
using System;

namespace Fenrivia.SmartDownloader.ThirdParty.Compress.Zip {
    internal class UnzipException : Exception {
        private const string InnerExceptionMessage = "Raise exception because inner exception";

        /// <summary>
        /// Each property access builds a new instance, so every throw gets its own exception
        /// object.
        /// </summary>
        internal static UnzipException EndCentralDirectoryParsingException => new UnzipException("Fail to parse zip file metadata(End Of Central Directory)");
        internal static UnzipException CentralDirectoryParsingException => new UnzipException("Fail to parse zip entry metadata(Central Directory))");
        internal static UnzipException LocalFileParsingException => new UnzipException("Fail to parse zip entry(Local File)");
        internal static UnzipException NoDeflateException => new UnzipException("Zip entry doesn't use defalte algorithm");

        public UnzipException(string message) : base(message) {
        }

        /// <summary>
        /// ZipFile.ExtractToDirectory uses this form to wrap any exception raised while extracting.
        /// </summary>
        public UnzipException(Exception innerException) : base(InnerExceptionMessage, innerException) {
        }

        public UnzipException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
