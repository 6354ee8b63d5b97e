using System.IO;
using System.Text;

namespace Fenrivia.SmartDownloader.ThirdParty.Compress.Zip
{
    /// <summary>
    ///     Responsible for loading the central directory file header
    /// </summary>
    internal class CentralDirectoryFileHeader
    {
        /// <summary>
        ///     Head signature ("PK\001\002"), fixed value
        /// </summary>
        internal const int Signature = 0x2014b50;

        /// <summary>
        ///     Version made by
        /// </summary>
        internal ushort MadeVersion { get; set; }

        /// <summary>
        ///     Version needed to extract
        /// </summary>
        internal ushort NeedVersion { get; set; }

        /// <summary>
        ///     General purpose bit flag
        /// </summary>
        internal ushort Flag { get; set; }

        /// <summary>
        ///     Compression method
        /// </summary>
        internal ushort Method { get; set; }

        /// <summary>
        ///     Last mod file time
        /// </summary>
        internal ushort LastModifyTime { get; set; }

        /// <summary>
        ///     Last mod file date
        /// </summary>
        internal ushort LastModifyDate { get; set; }

        /// <summary>
        ///     Crc-32 value
        /// </summary>
        internal uint Crc { get; set; }

        /// <summary>
        ///     Compressed size
        /// </summary>
        internal uint CompressionSize { get; set; }

        /// <summary>
        ///     Uncompressed size
        /// </summary>
        internal uint UncompressionSize { get; set; }
        
        /// <summary>
        ///     Relative offset of local header
        /// </summary>
        internal uint RelativeOffset { get; set; }

        /// <summary>
        ///     File name
        /// </summary>
        internal string FileName { get; set; }

        /// <summary>
        ///     Disk number of start
        /// </summary>
        internal ushort FileStartDiskNumber { get; set; }

        /// <summary>
        ///     Internal file attributes
        /// </summary>
        internal ushort InternalFileAttr { get; set; }

        /// <summary>
        ///     External file attributes
        /// </summary>
        internal uint ExternalFileAttr { get; set; }

        /// <summary>
        ///     read from reader
        /// </summary>
        /// <param name="reader">read from</param>
        /// <returns></returns>
        internal static CentralDirectoryFileHeader Read(BinaryReader reader)
        {
            // Expects the reader to sit just past the 4-byte signature, so the first field read is
            // the version made by. The reads follow the on-disk field order, and BinaryReader
            // reads them as little-endian, which is what ZIP uses.
            var header = new CentralDirectoryFileHeader
                {
                    MadeVersion = reader.ReadUInt16(),
                    NeedVersion = reader.ReadUInt16(),
                    Flag = reader.ReadUInt16(),
                    Method = reader.ReadUInt16(),
                    LastModifyTime = reader.ReadUInt16(),
                    LastModifyDate = reader.ReadUInt16(),
                    Crc = reader.ReadUInt32(),
                    CompressionSize = reader.ReadUInt32(),
                    UncompressionSize = reader.ReadUInt32(),
                };  

            // The three lengths come before the remaining fixed fields but apply to the variable
            // data after RelativeOffset. They must be kept in locals in this order.
            var fileNameLength = reader.ReadUInt16();
            var fileExtraDataLength = reader.ReadUInt16();
            var fileCommentLength = reader.ReadUInt16();
            // The fixed part ends with these fields: 42 bytes after the signature, 46 with it.
            header.FileStartDiskNumber = reader.ReadUInt16();
            header.InternalFileAttr = reader.ReadUInt16();
            header.ExternalFileAttr = reader.ReadUInt32();
            header.RelativeOffset = reader.ReadUInt32();

            // A zero length gives an empty array and so an empty name. Near the end of the stream
            // ReadBytes can return fewer bytes without throwing.
            var nameBytes = reader.ReadBytes(fileNameLength);
            header.FileName = Encoding.UTF8.GetString(nameBytes);

            // Extra data and comment are read and discarded so that the reader ends at the start
            // of the next record. Skipping either would misalign every following header.
            reader.ReadBytes(fileExtraDataLength);
            reader.ReadBytes(fileCommentLength);

            return header;
        }

        /// <summary>
        ///     Represent instance's Readable string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return
                $"{nameof(MadeVersion)}: {MadeVersion}, " +
                $"{nameof(NeedVersion)}: {NeedVersion}, " +
                $"{nameof(Flag)}: {Flag}, " +
                $"{nameof(Method)}: {Method}, " +
                $"{nameof(LastModifyTime)}: {LastModifyTime}, " +
                $"{nameof(LastModifyDate)}: {LastModifyDate}, " +
                $"{nameof(Crc)}: {Crc}, " +
                $"{nameof(CompressionSize)}: {CompressionSize}, " +
                $"{nameof(UncompressionSize)}: {UncompressionSize}, " +
                $"{nameof(RelativeOffset)}: {RelativeOffset}, " +
                "FileName: " + FileName;
        }
    }
}
