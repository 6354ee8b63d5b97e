/*
 * Summarizes a metafile check: project, publish date, total file count and the files to patch. The
 * patch count and the bytes those files will occupy are derived from that list.
 */
using System.Linq;
using System.Collections.Generic;

namespace Fenrivia.SmartDownloader.Metafile
{
    internal class MetafileResponse
    {
        public MetafileResponse(string projectName, string publishDate, int totalFileCount, List<MetafilePatchInfo> patchInfoList)
        {
            ProjectName = projectName;
            PublishDate = publishDate;
            PatchInfoList = patchInfoList;
            TotalFileCount = totalFileCount;
            // Each file counts its size plus its compressed size, so files of 100/40 and 200/80
            // bytes give 420. A null list gives 0, as PatchFileCount also does.
            WillOccupyBytes = PatchInfoList?.Sum(CalculateOccupyBytesPerFile) ?? 0;
        }

        public string ProjectName { get; }
        public string PublishDate { get; }
        public int TotalFileCount { get; }
        public List<MetafilePatchInfo> PatchInfoList { get; }
        public int PatchFileCount => PatchInfoList?.Count ?? 0;
        public long WillOccupyBytes { get; }

        public override string ToString()
        {
            return "ProjectName: " + ProjectName + ", PublishDate: " + PublishDate + ", "
                + $"{nameof(TotalFileCount)}: {TotalFileCount}, "
                + $"{nameof(PatchInfoList)}: {PatchInfoList?.Count}";
        }

        private long CalculateOccupyBytesPerFile(MetafilePatchInfo patchinfo)
        {
            return patchinfo.FileSize + patchinfo.FileCompSize;
        }
    }
}
