/*
 * Plain data holder for one file's download progress, tagged by thread and file number.
 */
namespace Fenrivia.SmartDownloader
{
	public class FileStreamInfo
	{
		public int ThreadId { get; set; }
		public string FileName { get; set; }
		public long DownloadedBytes { get; set; }
		public long TotalBytes { get; set; }
		public uint FileNumber { get; set; }
	}
}
