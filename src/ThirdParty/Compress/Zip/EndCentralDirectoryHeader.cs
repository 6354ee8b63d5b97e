using System;
using System.IO;

namespace Fenrivia.SmartDownloader.ThirdParty.Compress.Zip
{
    /// <summary>
    ///     Represent the end of central directory header structure.
    /// </summary>
    internal class EndCentralDirectoryHeader
    {
        /// <summary>
        ///     Signature of end central directory header structure.
        /// </summary>
        private const int Signature = 0x06054b50;

        /// <summary>
        ///     Number of this current zip disk.
        /// </summary>
        internal ushort NumOfThisDisk { get; set; }

        /// <summary>
        ///     Number of the disk with the start of the central directory
        /// </summary>
        internal ushort PositionStartCentralDir { get; set; }

        /// <summary>
        ///     Total number of central directory record of this disk
        /// </summary>
        internal ushort NumberOfCentralDirectory { get; set; }

        /// <summary>
        ///     Total number of central directory record. All volume.
        /// </summary>
        internal ushort TotalNumOfCentralDirectoryRecords { get; set; }

        /// <summary>
        ///     Size of central directory (bytes). Many volume.
        /// </summary>
        internal uint SizeOfCentralDirectory { get; set; }

        /// <summary>
        ///     Offset of start of central directory.
        /// </summary>
        internal uint OffsetStartCentralDirectory { get; set; }

        /// <summary>
        ///     Comment
        /// </summary>
        internal byte[] Comment { get; set; }

        internal static EndCentralDirectoryHeader Read(BinaryReader reader)
        {
            try
            {
                // 22 bytes is the smallest end record, a signature plus fixed fields with an empty
                // comment. With no comment, the signature sits exactly at Length - 22. A stream
                // shorter than that makes Seek throw, which is caught below.
                reader.BaseStream.Seek(-22, SeekOrigin.End);
                // Each failed probe reads 4 bytes and then steps back 5, moving the start one byte
                // earlier. For Length 100 the probes start at 78, 77, 76 and so on.
                while (reader.ReadInt32() != Signature)
                {
                    // The Position checked here is after the 4-byte read.
                    if (reader.BaseStream.Position + 4 > reader.BaseStream.Length) return null;
                    // Stepping back past offset 0 makes Seek throw. The catch then turns an
                    // archive with no signature into null.
                    reader.BaseStream.Seek(-5, SeekOrigin.Current);
                }

                // Reached only right after the signature, so these reads take the fixed fields in
                // file order.
                var header = new EndCentralDirectoryHeader
                    {
                        NumOfThisDisk = reader.ReadUInt16(),
                        PositionStartCentralDir = reader.ReadUInt16(),
                        NumberOfCentralDirectory = reader.ReadUInt16(),
                        TotalNumOfCentralDirectoryRecords = reader.ReadUInt16(),
                        SizeOfCentralDirectory = reader.ReadUInt32(),
                        OffsetStartCentralDirectory = reader.ReadUInt32(),
                    };
                // read comment length and read out the content
                var commentLength = reader.ReadUInt16();
                // The declared length can exceed the remaining bytes. ReadBytes then returns a
                // shorter array instead of failing.
                header.Comment = reader.ReadBytes(commentLength);
                return header;

            }
            catch (Exception e)
            {
                // Any read or seek failure is logged with the stream position and length, and
                // yields null rather than propagating.
                SmartDlLogger.Error($"Raise exception when load ECD header, [Position:{reader.BaseStream.Position}][File length:{reader.BaseStream.Length}]", e);
                return null;
            }
        }

        public override string ToString()
        {

            return
                $"{nameof(NumOfThisDisk)}: {NumOfThisDisk}, " +
                $"{nameof(PositionStartCentralDir)}: {PositionStartCentralDir}, " +
                $"{nameof(NumberOfCentralDirectory)}: {NumberOfCentralDirectory}, " +
                $"{nameof(TotalNumOfCentralDirectoryRecords)}: {TotalNumOfCentralDirectoryRecords}, " +
                $"{nameof(SizeOfCentralDirectory)}: {SizeOfCentralDirectory}, " +
                $"{nameof(OffsetStartCentralDirectory)}: {OffsetStartCentralDirectory}, " +
                $"{nameof(Comment)}: {Comment}";
        }
    }
}
