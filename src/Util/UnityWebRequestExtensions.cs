/*
 * Treats a UnityWebRequest as failed when it reports either a network error or an HTTP error.
 */
using UnityEngine.Networking;

namespace Fenrivia.SmartDownloader.Util
{
    internal static class UnityWebRequestExtensions
    {
        public static bool IsError(this UnityWebRequest request)
        {
            return request.isNetworkError || request.isHttpError;
        }
    }
}
