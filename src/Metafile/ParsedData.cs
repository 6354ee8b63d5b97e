using System.Collections.Generic;

namespace Fenrivia.SmartDownloader.Metafile
{
    /// <summary>
    /// 원격 리소스 metafile 파싱 결과
    /// </summary>
    internal class ParsedData
    {
        /// <summary>
        /// 해당 metafile을 생성한 프로젝트 이름
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// 해당 metafile을 생성한 Publish 날짜정보
        /// </summary>
        public string PublishDate { get; set; }

        /// <summary>
        /// 해당 metafile을 생성하기 위해 사용한 해시 알고리즘 종류
        /// "MD5", "SHA3"
        /// </summary>
        public string ChecksumAlgorithm { get; set; }

        /// <summary>
        /// 원격 리소스에 대한 파일 리스트
        /// </summary>
        /// <list type="table/">
        ///     <item>
        ///         <term>key : </term>
        ///         <description>파일의 RootPath</description>
        ///     </item>
        ///     <item>
        ///         <term>value : </term>
        ///         <description>파일 정보</description>
        ///     </item>
        /// </list>
        public Dictionary<string, MetafilePatchInfo> FileList { get; set; }

        /// <summary>
        /// 특정 파일 혹은 파일들을 다운로드 받기로 설정했는데,
        /// 해당 파일이 원격 리소스에 없는 경우
        /// </summary>
        public bool IsFileNotFound { get; set; }
    }
}
