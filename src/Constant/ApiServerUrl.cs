/*
 * Holds two server base addresses and an API version, and Of builds a service-info request URL
 * from a base address, an appkey and a service name.
 */
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Constant
{
    internal static class ApiServerUrl
    {
        public const string DEFAULT_URL = "https://api-smartdl.example";
        public const string ALPHA_URL = "http://alpha-api-smartdownloader.example:10081";
        public const string API_VERSION = "v2.0";

        public static string Of(string url, string appkey, string serviceName)
        {
            return UrlUtil.Combine(
                url,
                "/smartdl/v1.5/appkeys/", appkey,
                "services", serviceName,
                "service-info", API_VERSION);
        }
    }
}
