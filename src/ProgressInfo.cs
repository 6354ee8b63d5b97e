/*
 * Snapshot of download progress handed to callers; SmartDl.Progress refills one shared instance
 * from ProgressService on each read.
 */
using System;
using System.Collections.Generic;

namespace Fenrivia.SmartDownloader
{
    public class ProgressInfo
    {
        public ProgressInfo()
        {
            this.Clear();
        }

        /// <summary>
        /// Resets only percentage, speed, byte counts and total file count; CompletedFileCount,
        /// IsCompleted and FileMap keep their values.
        /// </summary>
        internal void Clear()
        {
            this.Percentage = 0;
            this.Speed = 0;
            this.DownloadedBytes = 0;
            this.TotalFileBytes = 0;
            this.TotalFileCount = 0;
        }

        /// <summary>
        /// Filled by SmartDl.Progress from ProgressService.FileDownInfoMap; neither the constructor
        /// nor Clear sets it, so it is null until then.
        /// </summary>
        public Dictionary<int, DownloadFileInfo> FileMap { get; set; }

        public float Percentage { get; set; } // 0 ~ 100, %

        public float Speed { get; set; } // (bps) (1bps == 1byte/sec)

        public long DownloadedBytes { get; set; } //Bytes

        public long TotalFileBytes { get; set; } //Bytes

        public uint CompletedFileCount { get; set; }

        public uint TotalFileCount { get; set; }

        public bool IsCompleted { get; set; }
        
        [Obsolete("Use ProgressInfo.DownloadedBytes instead")]
        public long TotalReceivedBytes
        {
            get { return DownloadedBytes; }
        }

        [Obsolete("Use ProgressInfo.TotalFileCount instead")]
        public uint TotalFileNumber
        {
            get { return TotalFileCount; }
        }
    }
}
