/*
 * Contract for one download. Send and ResendGet start or repeat the request and report success as
 * a bool, and each Update call returns a DownloadUpdateResult. The properties expose status,
 * progress and byte counts, and the interface is IDisposable, so each request must be disposed.
 */
using Fenrivia.SmartDownloader.Models.Network;

namespace Fenrivia.SmartDownloader.Network {
    interface IDownloadRequest : System.IDisposable {
        bool IsSuccess { get; }
        bool IsDone { get; }
        int StatusCode { get; }
        string Error { get; }
        DownloadUrl Url { get; }
        string Path { get; }
        float Progress { get; }
        long DownloadedBytes { get; }
        
        bool Send();
        bool ResendGet();
        void OnPaused(bool isPaused);

        DownloadUpdateResult Update();
    }
}
