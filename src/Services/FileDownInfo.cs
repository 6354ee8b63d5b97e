/*
 * Tracks the progress of one download-and-unzip task. Name, size, number and completion come
 * straight from the task and its patch info. The object keeps its own downloaded-byte count, start
 * time and resend count.
 */
using System;
using Fenrivia.SmartDownloader.Tasks;

namespace Fenrivia.SmartDownloader.Services
{
	internal class FileDownInfo
	{
		internal string FileName { get { return this._downloadAndUnzipTask.PatchInfo.FileName; } }
		internal long CurrentDownloadSize { get { return this._currentDownloadSize; } }
		internal int TotalSize { get { return this._downloadAndUnzipTask.PatchInfo.FileCompSize; } }
		internal int FileNumber { get { return this._downloadAndUnzipTask.FileNumber; } }
		internal bool IsCompleteDownload { get { return this._downloadAndUnzipTask.IsCompleteDownload; } }
		internal DateTime StartTime { get { return this._startDateTime; } }
		/// <summary>
		/// Unlike CurrentDownloadSize, this is set directly with no check against earlier values.
		/// </summary>
		internal long RawCurrentDownloadSize { get; set; }

		private DateTime _startDateTime;
		private long _currentDownloadSize;
		private readonly DownloadAndUnzipTask _downloadAndUnzipTask;
		private int _resendCount;

		internal FileDownInfo(DownloadAndUnzipTask task)
		{
			this._downloadAndUnzipTask = task;
			this._currentDownloadSize = 0;
			this._startDateTime = DateTime.Now;
			this._resendCount = 0;
		}

		/// <summary>
		/// Keeps the largest value seen, so a late smaller report is ignored: 500 then 300 leaves
		/// 500.
		/// </summary>
		internal void SetDownloadedBytesIfHigher(long downloadedBytes)
		{
			if (this._currentDownloadSize <= downloadedBytes)
				this._currentDownloadSize = downloadedBytes;
		}

		public override string ToString()
		{
			return $"FileName: {FileName}, " +
			       $"{nameof(RawCurrentDownloadSize)}: {RawCurrentDownloadSize}, " +
			       $"ResendCount: {_resendCount}, " +
			       $"{nameof(TotalSize)}: {TotalSize}";
		}

		public void IncrementResendCount()
		{
			this._resendCount++;
		}
	}
}
