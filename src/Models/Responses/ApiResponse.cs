/*
 * Wraps a parsed JSON API response. The result header is read once at construction, and the other
 * top-level fields are read as strings on demand. Without a "header" object, IsSuccessful stays
 * false, Code stays -1 and Message stays null.
 */
using LitJson;

namespace Fenrivia.SmartDownloader.Models.Responses
{
    internal class ApiResponse
    {
        private readonly JsonData json;

        public bool   IsSuccessful { get; }
        public int    Code         { get; } = -1;
        public string Message      { get; }

        public string RelationKey     => GetStringOrNull("relationKey");
        public string CdnUrl           => GetStringOrNull("cdnUrl");
        public string SubCdnUrl        => GetStringOrNull("subCdnUrl");
        public bool   HasHeader        { get; }
        public string StatisticsRelationKey => GetStringOrNull("statisticsRelationKey");
        public string SystemLogRelationKey => GetStringOrNull("systemLogRelationKey");

        public ApiResponse(JsonData json)
        {
            this.json = json;

            HasHeader = json.ContainsKey("header");
            if (HasHeader)
            {
                JsonData header = json["header"];
                this.IsSuccessful = (bool)header["isSuccessful"];
                this.Code = (int)header["resultCode"];
                this.Message = (string)header["resultMessage"];
            }
        }

        private string GetStringOrNull(string key)
        {
            // An absent key and a JSON null both give null. Any other present value is cast to a
            // string.
            if (!json.ContainsKey(key) 
             || json[key] == null)
            {
                return null;
            }

            return (string)json[key];
        }
    }
}
