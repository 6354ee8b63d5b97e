/*
 * Chooses the request type by platform: the iOS player gets the native IosRequest, and every other
 * platform gets UWRequest. Each gets the download path, a resend count of 0 and the URL.
 */
using UnityEngine;

namespace Fenrivia.SmartDownloader.Network
{
    internal static class DownloadRequestFactory
    {
        private const int DefaultResendCount = 0;
        
        public static IDownloadRequest Create(string url, string downloadPath)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                return new IosRequest(downloadPath, DefaultResendCount) {Url = url};

            return new UWRequest(downloadPath, DefaultResendCount) {Url = url};
        }
    }
}
