/*
 * Holds the relation key and CDN address pair returned by the API; the main and sub URLs are
 * combined into one CdnUrl of type MAIN.
 */
using Fenrivia.SmartDownloader.Models.Network;

namespace Fenrivia.SmartDownloader.Services
{
    internal class ApiResult
    {
        public string RelationKey { get; }
        public CdnUrl CdnUrl { get; }

        public ApiResult(string relationKey, string cdnUrl, string subCdnUrl)
        {
            RelationKey = relationKey;
            CdnUrl = new CdnUrl(cdnUrl, subCdnUrl, CdnUrlType.MAIN);
        }

        /// <summary>
        /// Valid only when the key is non-empty and the CdnUrl itself is valid.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(RelationKey) && CdnUrl.IsValid;

        public override string ToString()
        {
            return string.Format("{0}: {1}", nameof(CdnUrl), CdnUrl);
        }
    }
}
