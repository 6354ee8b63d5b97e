/*
 * Parses one ZIP local file header from a BinaryReader into a plain record. It reads the fixed
 * fields first, then the file name and extra field, whose lengths come last in the fixed part.
 * Read expects the reader to sit just past the four-byte signature, which the caller checks
 * against Signature. It leaves the reader at the first byte of the entry's compressed data, and
 * ZipFile takes the data position from there.
 */
using System.IO;
using System.Text;

namespace Fenrivia.SmartDownloader.Compress.Zip
{
    class LocalFileHeader
    {
        /// <summary>
        /// Little-endian value of the local header signature bytes; ZipFile compares it with the
        /// Int32 read at each central directory offset before calling Read.
        /// </summary>
        internal const int Signature = 0x04034b50;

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

        internal static LocalFileHeader Read(BinaryReader reader)
        {
            // Fields are read in on-disk order, and BinaryReader reads little-endian, matching the
            // ZIP layout, so reordering these initializers would misparse every field after the
            // change.
            var lfh = new LocalFileHeader
            {
                NeedVersion = reader.ReadUInt16(),
                Flag = reader.ReadUInt16(),
                Method = reader.ReadUInt16(),
                ModificationTime = reader.ReadUInt16(),
                ModificationDate = reader.ReadUInt16(),
                Crc = reader.ReadUInt32(),
                CompressionSize = reader.ReadInt32(),
                UncompressionSize = reader.ReadInt32()
            };

            var fileNameLength = reader.ReadUInt16();
            var extraLength = reader.ReadUInt16();
            // The name is always decoded as UTF-8 whatever the Flag bits hold, and the extra field
            // is kept as raw bytes.
            lfh.FileName = Encoding.UTF8.GetString(reader.ReadBytes(fileNameLength));
            lfh.Extra = reader.ReadBytes(extraLength);

            return lfh;
        }

        public override string ToString()
        {
            return
            $"{nameof(NeedVersion)}: {NeedVersion}, " +
            $"{nameof(Flag)}: {Flag}, " +
            $"{nameof(Method)}: {Method}, " +
            $"{nameof(ModificationTime)}: {ModificationTime}, " +
            $"{nameof(ModificationDate)}: {ModificationDate}, " +
            $"{nameof(Crc)}: {Crc}, " +
            $"{nameof(CompressionSize)}: {CompressionSize}, " +
            $"{nameof(UncompressionSize)}: {UncompressionSize}, " +
            $"{nameof(FileName)}: {FileName}, " +
            $"{nameof(Extra)}: {Extra}";
        }
    }
}
