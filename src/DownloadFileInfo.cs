/*
 * Per-thread progress record for one DownloadTask: file name, size and file number are read
 * through the task, while this object tracks the bytes downloaded so far, a resend counter and the
 * start time taken at construction.
 */
using Fenrivia.SmartDownloader.Tasks;
using System;

namespace Fenrivia.SmartDownloader
{
    public class DownloadFileInfo
    {
        private readonly DateTime startDateTime;

        private readonly int threadId;
        private readonly DownloadTask downloadTask;

        private long currentDownloadSize;

        private int resendCount;

        internal bool IsCompleteDownload { get { return downloadTask.IsCompleteDownload; } }

        internal DateTime StartTime { get { return startDateTime; } }

        /// <summary>
        /// Set from outside and shown only by ToString here; DownloadedBytes reads the separate
        /// field that only grows.
        /// </summary>
        internal long RawCurrentDownloadSize { get; set; }

        public int ThreadId { get { return this.threadId; } }

        public string FileName { get { return downloadTask.PatchInfo.FileName; } }

        public long DownloadedBytes { get { return this.currentDownloadSize; } }

        /// <summary>
        /// Size taken from PatchInfo.FileCompSize and cast to uint.
        /// </summary>
        public uint TotalBytes { get { return (uint)downloadTask.PatchInfo.FileCompSize; } }

        public uint FileNumber { get { return (uint)downloadTask.FileNumber; } }

        internal DownloadFileInfo(int threadId, DownloadTask task)
        {
            this.threadId = threadId;
            this.downloadTask = task;

            this.currentDownloadSize = 0;

            this.startDateTime = DateTime.Now;

            this.resendCount = 0;
        }

        /// <summary>
        /// Keeps the largest reported value, so a late or repeated smaller report cannot move
        /// DownloadedBytes backwards; e.g. reports of 500 then 300 leave 500.
        /// </summary>
        internal void SetDownloadedBytesIfHigher(long downloadedBytes)
        {
            if (this.currentDownloadSize <= downloadedBytes)
            {
                this.currentDownloadSize = downloadedBytes;
            }
        }

        internal void IncrementResendCount()
        {
            this.resendCount++;
        }

        public override string ToString()
        {
            return "FileName: " + this.FileName + ", " +
                   $"{nameof(this.RawCurrentDownloadSize)}: {this.RawCurrentDownloadSize}, " +
                   $"ResendCount: {this.resendCount}, " +
                   $"{nameof(this.TotalBytes)}: {this.TotalBytes}";
        }
    }
}
