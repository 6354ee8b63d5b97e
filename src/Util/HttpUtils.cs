/*
 * Status checks: 400 and above is an error, while anything but 200 is not OK, so 304 is not OK yet
 * not an error.
 */
using System.Net;

namespace Fenrivia.SmartDownloader.Util
{
    internal static class HttpUtils
    {
        public static bool IsErrorStatusCode(int statusCode)
        {
            return statusCode >= 400;
        }

        public static bool IsNotOkStatusCode(int statusCode)
        {
            return statusCode != (int) HttpStatusCode.OK;
        }
    }
}
