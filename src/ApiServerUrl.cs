/*
 * Builds the service-info endpoint URL from a base server address, app key and service name, with
 * default and alpha base addresses.
 */
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader
{
    internal static class ApiServerUrl
    {
        internal const string DefaultUrl = "https://api-smartdl.example";

        internal const string AlphaUrl = "http://alpha-api-smartdl.example:10081";

        /// <summary>
        /// Joins the segments in order via UrlUtil.Combine, appkey before service name.
        /// </summary>
        internal static string Of(string url, string appKey, string serviceName)
        {
            return UrlUtil.Combine(url, "/smartdl/v1.5/appkeys/", appKey, "services", serviceName, "service-info");
        }
    }
}
