/*
 * Reports the outcome of one update tick of a download: still downloading with or without new
 * bytes, complete, scheduled for resend, or failed with an error. The constructor is private, so
 * instances come only from the four factory methods. InvokeIfComplete and InvokeIfError return the
 * same instance, so a caller can chain both checks on one result.
 */
using System;

namespace Fenrivia.SmartDownloader.Models.Network
{
    internal class DownloadUpdateResult
    {
        public DownloadUpdateResultCode Code       { get; private set; }
        public bool                     IsComplete => Code == DownloadUpdateResultCode.COMPLETE;
        private bool                    IsSuccess  { get; set; }
        private DownloadUpdateError     Error      { get; set; }

        private DownloadUpdateResult()
        {
        }

        public static DownloadUpdateResult ProgressDownload(bool isReceiveDownload)
        {
            return new DownloadUpdateResult
            {
                Code    = isReceiveDownload ? DownloadUpdateResultCode.DOWNLOADING_AND_RECEIVED : DownloadUpdateResultCode.DOWNLOADING_AND_NOT_RECEIVED,
                IsSuccess = true,
                Error   = null,
            };
        }

        public static DownloadUpdateResult CompleteDownload()
        {
            return new DownloadUpdateResult
            {
                Code    = DownloadUpdateResultCode.COMPLETE,
                IsSuccess = true,
                Error   = null,
            };
        }

        /// <summary>
        /// A resend is marked unsuccessful but carries no error, so InvokeIfError does not fire for
        /// it.
        /// </summary>
        public static DownloadUpdateResult ResendDownload()
        {
            return new DownloadUpdateResult
            {
                IsSuccess = false,
                Error   = null,
                Code    = DownloadUpdateResultCode.DOWNLOADING_AND_RESEND,
            };
        }

        public static DownloadUpdateResult ErrorDownload(DownloadUpdateError error)
        {
            return new DownloadUpdateResult
            {
                Code    = DownloadUpdateResultCode.ERROR,
                IsSuccess = false,
                Error   = error,
            };
        }

        public DownloadUpdateResult InvokeIfComplete(Action onComplete)
        {
            if (IsComplete)
            {
                // A null callback is skipped and the result is still returned.
                onComplete?.Invoke();
            }

            return this;
        }

        public DownloadUpdateResult InvokeIfError(Action<DownloadUpdateError> onError)
        {
            // Both checks are needed because only ErrorDownload sets an error together with
            // IsSuccess false.
            if (IsSuccess == false
             && Error     != null)
            {
                onError?.Invoke(Error);
            }

            return this;
        }
        
    }
}
