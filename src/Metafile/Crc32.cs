using System;
using System.IO;

namespace Fenrivia.SmartDownloader.Metafile
{
    /// <summary>
    /// The standard CRC-32 (as zip uses) of a stream's bytes; System.IO.Hashing does the
    /// arithmetic.
    /// </summary>
    internal static class Crc32
    {
        /// <summary>
        /// From the stream's position to its end.
        /// </summary>
        public static uint CalculateCrc(Stream stream, int bufferSize)
        {
            return CalculateCrc(stream, long.MaxValue, bufferSize);
        }

        /// <summary>
        /// Over size bytes from offset.
        /// </summary>
        public static uint CalculateCrc(Stream stream, long offset, long size, int bufferSize)
        {
            stream.Seek(offset, SeekOrigin.Begin);
            return CalculateCrc(stream, size, bufferSize);
        }

        private static uint CalculateCrc(Stream stream, long size, int bufferSize)
        {
            var crc = new System.IO.Hashing.Crc32();
            var buffer = new byte[bufferSize];
            int read;
            while (size > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, size))) > 0)
            {
                crc.Append(new ReadOnlySpan<byte>(buffer, 0, read));
                size -= read;
            }

            return crc.GetCurrentHashAsUInt32();
        }
    }
}
