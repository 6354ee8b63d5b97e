/*
 * Holds the immutable outcome of one REST call: success flag, HTTP status, requested URL, error
 * text and response bytes. Success and Failure are the only ways to build one outside the type.
 * Success always has an empty error, and failure always has null data.
 */
namespace Fenrivia.SmartDownloader.Network.Rest
{
    internal struct RestResult
    {
        public bool   IsSuccess  { get; }
        public int    StatusCode { get; }
        public string Url        { get; }
        public string Error      { get; }
        public byte[] Data       { get; }

        private RestResult(bool isSuccess, int statusCode, string url, string error, byte[] data)
        {
            IsSuccess  = isSuccess;
            StatusCode = statusCode;
            Url        = url;
            Error      = error;
            Data       = data;
        }

        public static RestResult Success(int statusCode, string url, byte[] data)
        {
            return new RestResult(
                isSuccess : true, 
                statusCode: statusCode, 
                url       : url, 
                error     : string.Empty, 
                data      : data);
        }

        public static RestResult Failure(int statusCode, string url, string error)
        {
            return new RestResult(
                isSuccess : false, 
                statusCode: statusCode, 
                url       : url, 
                error     : error, 
                data      : null);
        }

        public override string ToString()
        {
            string text = $"{nameof(IsSuccess)}: {IsSuccess}, " +
                          $"{nameof(StatusCode)}: {StatusCode}, " +
                          $"Url: {Url}";

            // Error is shown only when non-empty, which rules out every result made by Success.
            if (string.IsNullOrEmpty(Error) == false)
            {
                text += $", Error: {Error}";
            }
            
            // Data bytes are never printed. Only a null payload is noted, as every result made by
            // Failure has.
            if (Data == null)
            {
                text += ", Data: (null)";
            }

            return text;
        }
    }
}
