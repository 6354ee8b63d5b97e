using System.Text;
using LitJson;

namespace Fenrivia.SmartDownloader.ThirdParty.Json
{
    internal static class JsonExtensions
    {
        /// <summary>
        /// Parses UTF-8 JSON bytes; bytes that are not valid JSON give null.
        /// </summary>
        public static JsonData ToJson(this byte[] data)
        {
            try
            {
                return JsonMapper.ToObject(Encoding.UTF8.GetString(data));
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
