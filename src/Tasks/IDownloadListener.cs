/*
 * Callbacks for a running download: progress with a received-bytes flag and an int count, a resend
 * notice, and an error carrying a ResultCode and a message.
 */
namespace Fenrivia.SmartDownloader.Tasks {
    interface IDownloadListener {
        void OnProgress(bool isReceiveBytes, int downloadBytes);
        void OnResend();
        void OnError(ResultCode code, string message);
    }
}
