/*
 * Parses a ZIP local file header from a BinaryReader positioned just after its 4-byte signature.
 * ZipFile.ExtractEntries reads that signature and checks it against Signature first. The fixed
 * fields are read little-endian in header order, followed by the variable-length file name and
 * extra field.
 */
using System.IO;
using System.Text;

namespace Fenrivia.SmartDownloader.ThirdParty.Compress.Zip {
    internal class LocalFileHeader {
        /// <summary>
        /// Compared with the first Int32 at each local header offset taken from the central
        /// directory.
        /// </summary>
        internal const int Signature = 0x4034b50;
        
        internal ushort NeedVersion { get; set; }
        internal ushort Flag { get; set; }
        internal ushort Method { get; set; }
        internal ushort ModificationTime { get; set; }
        internal ushort ModificationDate { get; set; }
        internal uint Crc { get; set; }
        internal int CompressionSize { get; set; }
        internal int UncompressionSize { get; set; }
        internal string FileName { get; set; }
        internal byte[] Extra { get; set; }

        /// <summary>
        /// After this returns, the reader sits at the first byte of the entry's data, which
        /// ExtractEntries records as the entry's start position.
        /// </summary>
        internal static LocalFileHeader Read(BinaryReader reader) {
            LocalFileHeader localFileHeader = new LocalFileHeader() {
                NeedVersion = reader.ReadUInt16(),
                Flag = reader.ReadUInt16(),
                Method = reader.ReadUInt16(),
                ModificationTime = reader.ReadUInt16(),
                ModificationDate = reader.ReadUInt16(),
                Crc = reader.ReadUInt32(),
                CompressionSize = reader.ReadInt32(),
                UncompressionSize = reader.ReadInt32(),
            };
            // Both lengths come before both variable fields. For example, lengths 5 and 0 read a
            // 5-byte UTF-8 name and an empty Extra array.
            ushort fileNameLength = reader.ReadUInt16();
            ushort extraFieldLength = reader.ReadUInt16();
            localFileHeader.FileName = Encoding.UTF8.GetString(reader.ReadBytes(fileNameLength));
            localFileHeader.Extra = reader.ReadBytes(extraFieldLength);
            return localFileHeader;
        }

        public override string ToString() {
            return $"{nameof(NeedVersion)}: {NeedVersion}, " +
                   $"{nameof(Flag)}: {Flag}, " +
                   $"{nameof(Method)}: {Method}, " +
                   $"{nameof(ModificationTime)}: {ModificationTime}, " +
                   $"{nameof(ModificationDate)}: {ModificationDate}, " +
                   $"{nameof(Crc)}: {Crc}, " +
                   $"{nameof(CompressionSize)}: {CompressionSize}, " +
                   $"{nameof(UncompressionSize)}: {UncompressionSize}, " +
                   $"FileName: {FileName}, " +
                   $"{nameof(Extra)}: {Extra}";
        }
    }
}
