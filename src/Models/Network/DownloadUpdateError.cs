/*
 * Pairs a result code with a message describing why a download update failed; both are fixed at
 * construction.
 */
namespace Fenrivia.SmartDownloader.Models.Network
{
    internal class DownloadUpdateError
    {
        public ResultCode Code    { get; }
        public string    Message { get; }
        
        public DownloadUpdateError(ResultCode code, string message)
        {
            Code    = code;
            Message = message;
        }
    }
}
