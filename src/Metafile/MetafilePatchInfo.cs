namespace Fenrivia.SmartDownloader.Metafile
{
    /// <summary>
    /// 하나의 파일에 대한 metafile 파싱 정보
    /// </summary>
    internal class MetafilePatchInfo
    {
        /// <summary>
        /// 파일이 위치한 경로
        /// </summary>
        public string RootPath { get; set; }

        /// <summary>
        /// 파일 이름
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 파일 일반 용량
        /// </summary>
        public int FileSize { get; set; }

        /// <summary>
        /// 파일 압축 용량
        /// </summary>
        public int FileCompSize { get; set; }

        /// <summary>
        /// 파일 버전(리소스 버전)
        /// </summary>
        public string FileVersion { get; set; }

        /// <summary>
        /// 파일 CRC 값.
        /// Unsigned Int number
        /// </summary>
        public int FileCheckSum { get; set; }

        /// <summary>
        /// Gives one line of "Name: value" pairs in declaration order, for example "RootPath: a,
        /// FileName: b.bin, FileSize: 10, FileCompSize: 4, FileVersion: 3, FileCheckSum: -5". The
        /// checksum prints as a signed int.
        /// </summary>
        public override string ToString()
        {
            return "RootPath: " + RootPath + ", FileName: " + FileName + ", "
                + $"{nameof(FileSize)}: {FileSize}, "
                + $"{nameof(FileCompSize)}: {FileCompSize}, " + "FileVersion: " + FileVersion + ", "
                + $"{nameof(FileCheckSum)}: {FileCheckSum}";
        }
    }
}
