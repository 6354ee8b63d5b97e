/*
 * Re-downloads metafile.json from the CDN and checks that it is still the same publication as the
 * response the service was built with. Fetching goes through RestApi.GetWithRetry with a hook that
 * fails over the CdnUrl and rebuilds the URL, and the outcome reaches the caller as an
 * InternalResult that carries the original response on success.
 */
using System;
using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Models.Network;
using Fenrivia.SmartDownloader.Network.Rest;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Services
{
    internal class VerifyService
    {
        private static readonly string TAG = "VerifyService";

        private readonly CdnUrl cdnUrl;
        private readonly string downloadDestPath;
        private readonly int retryCount;
        private readonly DownloadConfig downloadConfig;

        private readonly MetafileResponse originResponse;
        /// <summary>
        /// Recomputed on every read, so each use picks up the current CDN address after a failover
        /// and a fresh timestamp query; the traced URL and the requested one can therefore differ
        /// in timestamp.
        /// </summary>
        private string DownloadUrl => UrlUtil.AppendTimeStampQueryString(
            UrlUtil.Combine(cdnUrl.ToUrl(), "metafile.json"), DateTime.Now);


        public VerifyService(CdnUrl cdnUrl, MetafileResponse originResponse, string downloadDestPath, DownloadConfig downloadConfig)
        {
            this.cdnUrl = cdnUrl;
            this.originResponse = originResponse;
            this.downloadDestPath = downloadDestPath;
            retryCount = downloadConfig.RetryDownloadCountPerFile;
            this.downloadConfig = downloadConfig;
        }

        public void VerifyMetafile(Action<InternalResult<MetafileResponse>> callback)
        {
            SmartDlLogger.Trace(() => "Download metafile : " + DownloadUrl);

            var api = new RestApi(DownloadUrl);
            api.GetWithRetry(retryCount, result =>
            {
                // Negative status codes and codes of 400 or above count as failures, even when the
                // request itself reports success.
                if (!result.IsSuccess || result.StatusCode < 0 || result.StatusCode >= 400)
                {
                    SmartDlLogger.Error("Fail to download metafile");
                    SmartDlLogSender.EnqueueErrorLog(TAG, "Fail to download metafile", null, new System.Collections.Generic.Dictionary<string, string>() { { "path", downloadDestPath }, { "metafileUrl", DownloadUrl }, { "statusCode", result.StatusCode.ToString() }, { "cdnUrl", cdnUrl?.ToString() } });
                    callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_METAFILE_DOWNLOAD, ResultMessage.MetafileDownloadError(result.Error)));
                    return;
                }
                ParseMetafile(result.Data, callback);
            }, r => { cdnUrl.FailOver(); r.Url = DownloadUrl; });
        }

        private void ParseMetafile(byte[] data, Action<InternalResult<MetafileResponse>> callback)
        {
            var parser = new MetafileParser();
            var parsedData = parser.Parse(data, downloadConfig);
            if (parsedData == null)
            {
                callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_METAFILE_PARSE));
                return;
            }

            // A different publish date means the metafile changed since the original response was
            // taken, and this is reported as ERROR_CHANGE_METAFILE.
            if (!originResponse.PublishDate.Equals(parsedData.PublishDate))
            {
                callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.ERROR_CHANGE_METAFILE));

                return;
            }

            // On a match the original response is returned, not the freshly parsed one.
            callback?.Invoke(new InternalResult<MetafileResponse>(ResultCode.SUCCESS, originResponse));
        }
    }
}
