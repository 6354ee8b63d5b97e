/*
 * Reads a ZIP archive from a stream and extracts its deflate-compressed entries to a directory.
 * The constructor parses the end of central directory record. ExtractEntries then walks the
 * central directory, jumps to each local header and records where its data starts, and
 * ExtractToDirectory decompresses each recorded entry into a file. All reads share one stream and
 * one reader, so each step seeks before reading and entries are processed one at a time. Dispose
 * closes the given stream along with the reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Fenrivia.SmartDownloader.ThirdParty.Compress.Zip {
    internal class ZipFile : IDisposable {
        public const int COMPRESSION_METHOD_NO_COMPRESSION = 0;
        public const int COMPRESSION_METHOD_DEFLATED = 8;

        private readonly Stream _stream;
        private readonly BinaryReader _reader;
        private readonly EndCentralDirectoryHeader _eocd;

        /// <summary>
        /// A plain flag checked before each entry and before each buffer write; once set, it stays
        /// set.
        /// </summary>
        internal class CancellationToken {
            public bool IsCancel { get; private set; }

            public void Cancel() {
                IsCancel = true;
            }
        }

        public int EntryCount { get; }

        public static ZipFile Read(byte[] data) {
            return Read(new MemoryStream(data));
        }
        
        public static ZipFile Read(Stream stream) {
            return new ZipFile(stream);
        }

        private ZipFile(Stream stream) {
            _stream = stream;
            _reader = new BinaryReader(stream);
            // A null result means the end of central directory record could not be parsed, and
            // construction fails with an UnzipException.
            _eocd = EndCentralDirectoryHeader.Read(_reader);
            if (_eocd == null) {
                throw UnzipException.EndCentralDirectoryParsingException;
            }

            EntryCount = _eocd.NumberOfCentralDirectory;
        }

        public void ExtractToDirectory(string targetDirPath, CancellationToken cancellationToken = null) {
            // Called outside the try, so an empty path throws its UnzipException without being
            // wrapped a second time.
            EnsureTargetDirPath(targetDirPath);
            
            try {
                var buffer = new byte[65535];
                // The predicate names the methods to skip, so only deflated entries are returned.
                foreach (var entry in ExtractEntries(method => method != COMPRESSION_METHOD_DEFLATED)) {
                    // Cancelling returns quietly, and a file being written keeps only the bytes
                    // written so far.
                    if (cancellationToken?.IsCancel == true) {
                        return;
                    }

                    var entryPath = GetEntryPath(targetDirPath, entry.FileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                    using (var fileStream = new FileStream(entryPath, FileMode.Create)) {
                        using (var stream = entry.DecompressStream(_stream)) {
                            int len;
                            while ((len = stream.Read(buffer, 0, buffer.Length)) > 0) {
                                if (cancellationToken?.IsCancel == true) {
                                    return;
                                }
                                fileStream.Write(buffer, 0, len); 
                            }
                        }
                    }
                }
            } catch (Exception e) {
                throw new UnzipException(e);
            }
        }

        /// <summary>
        /// The trailing separator keeps a sibling such as /data/out2 from passing as a prefix of
        /// /data/out. For example, target /data/out with entry ../a.txt resolves to /data/a.txt,
        /// which does not start with /data/out/ and so throws.
        /// </summary>
        private static string GetEntryPath(string targetDirPath, string entryName) {
            var baseDir = Path.GetFullPath(targetDirPath);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
                baseDir += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(Path.Combine(baseDir, entryName));
            if (!fullPath.StartsWith(baseDir, StringComparison.Ordinal)) {
                throw UnzipException.LocalFileParsingException;
            }

            return fullPath;
        }

        private void EnsureTargetDirPath(string targetDirPath) {
            if (string.IsNullOrEmpty(targetDirPath)) {
                throw new UnzipException(new ArgumentNullException(nameof(targetDirPath)));
            }
        }

        public List<Entry> ExtractEntries(Func<int, bool> methodCondition) {
            _stream.Seek(
                _eocd.OffsetStartCentralDirectory,
                SeekOrigin.Begin
            );

            var centralDirectoryFileHeaders = new List<CentralDirectoryFileHeader>();
            // Reads consecutive central directory headers until a 4-byte value is not that
            // header's signature.
            while (_reader.ReadUInt32() == CentralDirectoryFileHeader.Signature) {
                centralDirectoryFileHeaders.Add(CentralDirectoryFileHeader.Read(_reader));
            }

            List<Entry> entries = new List<Entry>();
            foreach (CentralDirectoryFileHeader centralDirectory in centralDirectoryFileHeaders) {
                _stream.Seek(centralDirectory.RelativeOffset, SeekOrigin.Begin);
                if (_reader.ReadInt32() != LocalFileHeader.Signature) {
                    throw UnzipException.LocalFileParsingException;
                }

                LocalFileHeader localFileHeader = LocalFileHeader.Read(_reader);
                if (!methodCondition(localFileHeader.Method)) {
                    // The data start is the reader position right after the local header and its
                    // variable fields, and the length is the compressed size from the local
                    // header.
                    entries.Add(new Entry(localFileHeader.FileName, _reader.BaseStream.Position, localFileHeader.CompressionSize));
                }
            }

            return entries;
        }

        public void Dispose() {
            _stream?.Dispose();
            _reader?.Close();
        }
        
        internal class Entry {
            public long StartPosition { get; }

            public int Length { get; }

            public string FileName { get; }

            internal Entry(string fileName, long startPosition, int length) {
                StartPosition = startPosition;
                Length = length;
                FileName = fileName;
            }

            /// <summary>
            /// Both overloads seek the shared stream to StartPosition and leave it open when the
            /// DeflateStream is disposed, so reading two entries at once would interfere.
            /// </summary>
            public Stream DecompressStream(Stream zipFileStream) {
                zipFileStream.Seek(StartPosition, SeekOrigin.Begin);
                return new DeflateStream(zipFileStream, CompressionMode.Decompress, true);
            }

            public Stream DecompressStream(ZipFile zipFile) {
                var stream = zipFile._stream;
                stream.Seek(StartPosition, SeekOrigin.Begin);
                return new DeflateStream(stream, CompressionMode.Decompress, true);
            }
        }
    }
}
