/*
 * Reads a ZIP archive from a seekable stream and inflates its deflate entries to disk. The
 * constructor parses the end of central directory to get the entry count. ExtractEntries walks the
 * central directory, then each local header, and lists the deflate entries by data offset.
 * ExtractToDirectory inflates those entries one by one into files. Every step moves the one shared
 * stream and reader, so calls on the same instance must not interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Fenrivia.SmartDownloader.ThirdParty.Compress.Zip;

namespace Fenrivia.SmartDownloader.Compress.Zip
{
    internal class ZipFile : IDisposable
    {
        /// <summary>
        /// Points at one entry's compressed bytes by absolute stream offset; it holds no stream
        /// itself, so the caller supplies one that must still be open.
        /// </summary>
        internal class Entry
        {
            private readonly long _startPosition;
            private readonly int _length;
            private readonly byte[] _compressData;

            public string FileName { get; }

            internal Entry(string fileName, byte[] compressData)
            {
                FileName = fileName;
                _compressData = compressData;
            }

            internal Entry(string fileName, long startPosition, int length)
            {
                _startPosition = startPosition;
                _length = length;
                FileName = fileName;
            }

            /// <summary>
            /// Seeks to the data start and inflates from there; leaveOpen true means disposing the
            /// returned stream keeps the zip stream usable for the next entry.
            /// </summary>
            public Stream DecompressStream(Stream zipFileStream)
            {
                zipFileStream.Seek(_startPosition, SeekOrigin.Begin);
                return new DeflateStream(zipFileStream, CompressionMode.Decompress, true);
            }

            public Stream DecompressStream(ZipFile zipFile)
            {
                var stream = zipFile._stream;
                stream.Seek(_startPosition, SeekOrigin.Begin);
                return new DeflateStream(stream, CompressionMode.Decompress, true);
            }
        }
        private readonly Stream _stream;

        private readonly BinaryReader _reader;

        private readonly EndCentralDirectoryHeader _eocd;

        public int EntryCount { get; }

        public static ZipFile Read(byte[] data)
        {
            return Read(new MemoryStream(data));
        }

        public static ZipFile Read(Stream stream)
        {
            return new ZipFile(stream);
        }

        /// <summary>
        /// An archive whose end of central directory can't be parsed fails here, since a null from
        /// EndCentralDirectoryHeader.Read becomes EndCentralDirectoryParsingException.
        /// </summary>
        private ZipFile(Stream stream)
        {
            _stream = stream;
            _reader = new BinaryReader(stream);
            _eocd = EndCentralDirectoryHeader.Read(_reader);

            if (_eocd == null)
            {
                throw UnzipException.EndCentralDirectoryParsingException;
            }

            EntryCount = _eocd.NumberOfCentralDirectory;
        }


        /// <summary>
        /// Cooperative flag polled by ExtractToDirectory before each entry and before each buffer
        /// write; once set it cannot be reset.
        /// </summary>
        internal class CancellationToken
        {
            public bool IsCancel { get; private set; }

            public void Cancel()
            {
                IsCancel = true;
            }
        }

        public void ExtractToDirectory(string targetDirPath, CancellationToken cancellationToken = null)
        {
            // Called outside the try, so an empty or null path throws an UnzipException wrapping
            // ArgumentNullException without a second wrap.
            EnsureTargetDirPath(targetDirPath);

            try
            {
                // One 65,535-byte buffer is reused for every entry.
                var buffer = new byte[65535];
                foreach (var entry in ExtractEntries())
                {
                    // Checked before each entry, so a cancel between entries creates no further
                    // files.
                    if (cancellationToken?.IsCancel == true)
                    {
                        return;
                    }

                    // FileMode.Create overwrites existing files. Missing parent folders are
                    // created first.
                    var entryPath = GetEntryPath(targetDirPath, entry.FileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                    using (var fileStream = new FileStream(entryPath,
                        FileMode.Create))
                    {
                        using (var stream = entry.DecompressStream(_stream))
                        {
                            int readLength;
                            while ((readLength = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Returns without throwing; the file being written is left partial
                                // on disk.
                                if (cancellationToken?.IsCancel == true)
                                {
                                    return;
                                }

                                fileStream.Write(buffer, 0, readLength);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure inside, including the path check in GetEntryPath, is rethrown as
                // UnzipException with the original as inner exception.
                throw new UnzipException(e);
            }
        }

        /// <summary>
        /// Resolves an entry name under the target directory and throws if the result leaves it.
        /// The appended separator makes the prefix check exact: with target /out, the name
        /// ../outside/a resolves to /outside/a and throws, and ../out2/a resolves to /out2/a, which
        /// also throws because /out/ is not its prefix.
        /// </summary>
        private static string GetEntryPath(string targetDirPath, string fileName)
        {
            var basePath = Path.GetFullPath(targetDirPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new UnzipException("Zip entry path is outside of target directory");
            }

            return fullPath;
        }

        private void EnsureTargetDirPath(string targetDirPath)
        {
            if (string.IsNullOrEmpty(targetDirPath))
            {
                throw new UnzipException(new ArgumentNullException(nameof(targetDirPath)));
            }
        }

        /// <summary>
        /// Reads central directory headers while the next four bytes match their signature, then
        /// seeks to each entry's local header. Only entries with method 8 (deflate) are kept, and
        /// others are skipped silently. Each kept Entry records the position right after the local
        /// header, where its data begins.
        /// </summary>
        public List<Entry> ExtractEntries()
        {
            _stream.Seek(_eocd.OffsetStartCentralDirectory, SeekOrigin.Begin);

            var directories = new List<CentralDirectoryFileHeader>();
            while (_reader.ReadUInt32() == CentralDirectoryFileHeader.Signature)
            {
                directories.Add(CentralDirectoryFileHeader.Read(_reader));
            }

            var result = new List<Entry>();
            foreach (var centralDirectory in directories)
            {
                _stream.Seek(centralDirectory.RelativeOffset, SeekOrigin.Begin);
                // A missing local signature aborts the whole listing, not just that entry.
                if (_reader.ReadInt32() != LocalFileHeader.Signature)
                {
                    throw UnzipException.LocalFileParsingException;
                }

                var lfh = LocalFileHeader.Read(_reader);
                if (lfh.Method != 8u)
                {
                    continue;
                }

                result.Add(new Entry(lfh.FileName, _reader.BaseStream.Position, lfh.CompressionSize));
            }

            return result;
        }

        public void Dispose()
        {
            _stream?.Dispose();
            _reader?.Close();
        }
    }
}
