/*
 * Holds one download failure: the result code, the local time it happened, and the per-thread file
 * info captured when the error was reported.
 */
using System;

namespace Fenrivia.SmartDownloader.Tasks {
    internal class DownloadFailFileInfo {
        public ResultCode Code { get; set; }
        public DateTime FailTime { get; set; }
        public DownloadFileInfo DownInfo { get; set; }

        public DownloadFailFileInfo(ResultCode code, DateTime failTime, DownloadFileInfo downInfo) {
            Code = code;
            FailTime = failTime;
            DownInfo = downInfo;
        }
    }
}
