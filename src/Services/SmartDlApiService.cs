/*
 * Requests the download-service API for an app key and service name and turns the JSON reply into
 * an ApiResult delivered through a callback. The request time is recorded as a partial
 * elapsed-time statistic, and each failure stage maps to its own result code and message, with
 * most stages also queueing an error log.
 */
using System.Text;
using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.Models.Responses;
using Fenrivia.SmartDownloader.Network.Rest;
using Fenrivia.SmartDownloader.ThirdParty.Json;
using ConstantResultMessage = Fenrivia.SmartDownloader.Constant.ResultMessage;

namespace Fenrivia.SmartDownloader.Services
{
    internal class SmartDlApiService
    {
        public static SmartDlApiService Instance { get; } = new SmartDlApiService();

        public delegate void ApiCallback(InternalResult<ApiResult> requestResult);

        private static readonly string TAG = typeof(SmartDlApiService).Name;

        private SmartDlApiService()
        {
        }

        /// <summary>
        /// The callback is invoked at most once per response, from inside the RestApi response
        /// handler.
        /// </summary>
        public void RequestApi(string appkey, string serviceName, DownloadConfig config, ApiCallback callback)
        {
            StatisticsService.Instance.PartialElapsedTimeInfo.Start(PartialElapsedTimeType.SMART_DL_API_REQUEST);

            var api = new RestApi(Constant.ApiServerUrl.Of(config.ApiServerUrl, appkey, serviceName));
            api.Get(result =>
            {
                SmartDlLogger.Trace(() => "API Response : " + (result.Data == null ? "null" : Encoding.UTF8.GetString(result.Data)));
                // The timer stops before any check, so for every outcome the recorded time
                // excludes parsing and the callback.
                StatisticsService.Instance.PartialElapsedTimeInfo.End(PartialElapsedTimeType.SMART_DL_API_REQUEST);
                // A transport failure and an empty body both yield ERROR_RESPONSE_API with the
                // transport error message.
                if (!result.IsSuccess || result.Data == null)
                {
                    callback?.Invoke(new InternalResult<ApiResult>(ResultCode.ERROR_RESPONSE_API, ConstantResultMessage.ResponseApiError(result.Error)));
                    SmartDlLogSender.EnqueueErrorLog(TAG, "API response is null", null, new System.Collections.Generic.Dictionary<string, string>() { { "result", result.ToString() } });
                    return;
                }

                var data = result.Data.ToJson();
                // A body that is not JSON also yields ERROR_RESPONSE_API, but with the
                // invalid-format message and no error log.
                if (data == null)
                {
                    callback?.Invoke(new InternalResult<ApiResult>(ResultCode.ERROR_RESPONSE_API, ConstantResultMessage.INVALID_JSON_FORMAT_RESPONSE_API));
                    return;
                }

                var apiResponse = new ApiResponse(data);
                // A reply without a header is reported as ERROR_WRONG_REQUEST_API.
                if (!apiResponse.HasHeader)
                {
                    callback?.Invoke(new InternalResult<ApiResult>(ResultCode.ERROR_WRONG_REQUEST_API, ConstantResultMessage.RESPONSE_API_NO_HEADER));
                    SmartDlLogSender.EnqueueErrorLog(TAG, "API response is invalid", null, new System.Collections.Generic.Dictionary<string, string>() { { "result", result.ToString() }, { "apiResponse", data.ToJson() } });
                    return;
                }

                var apiResult =
                    new ApiResult(
                        apiResponse.RelationKey,
                        apiResponse.CdnUrl,
                        apiResponse.SubCdnUrl);

                var code = ResultCode.SUCCESS;

                // When the server reports failure the code becomes ERROR_REQUEST_API, yet the
                // parsed ApiResult and the server's code and message are still passed on, so
                // callers must check the code rather than only the payload.
                if (!apiResponse.IsSuccessful)
                {
                    SmartDlLogSender.EnqueueErrorLog(TAG, "API response successful is false", null, new System.Collections.Generic.Dictionary<string, string>() { { "hasHeader", apiResponse.HasHeader.ToString() }, { "apiResponse", data.ToJson() } });
                    code = ResultCode.ERROR_REQUEST_API;
                }

                callback?.Invoke(new InternalResult<ApiResult>(code, ConstantResultMessage.ApiResultCodeMessage(apiResponse.Code, apiResponse.Message), apiResult));
            });
        }
    }
}
