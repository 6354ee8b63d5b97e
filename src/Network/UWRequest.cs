/*
 * Downloads one file to a local path with UnityWebRequest, streaming the body through a
 * file-writing download handler, and supplies the transfer state TimeoutRequestBase needs. A
 * handler failure, while opening the file or while writing data, is kept as an exception and makes
 * the request finished and failed with a file error code. Each send builds a new handler and
 * request, and Dispose releases both.
 */
using System;

using UnityEngine.Networking;

using Fenrivia.SmartDownloader.Models.Network;
using Fenrivia.SmartDownloader.Injection;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Network
{
    internal class UWRequest : TimeoutRequestBase
    {
        private Exception                 innerException;
        private UnityWebRequest           request;
        private WriteFileDownloadHandler  handler;

        public          override string  Path            { get; }
        /// <summary>
        /// Gives -1 when no request exists, as after Dispose or when the file could not be set up.
        /// </summary>
        public          override int     StatusCode      => (int)(request?.responseCode ?? -1);
        /// <summary>
        /// Without a request, progress is 1 only for a finished success and 0 otherwise.
        /// </summary>
        public          override float   Progress        => request?.downloadProgress ?? (IsDone && IsSuccess ? 1f : 0f);
        public          override long    DownloadedBytes => (long?)request?.downloadedBytes ?? 0;
        private         bool             HasInnerException => innerException != null;
        /// <summary>
        /// A handler exception ends the download at once, even while the web request is still
        /// running.
        /// </summary>
        protected       override bool    IsDoneDownload    => HasInnerException || (request?.isDone ?? false);
        /// <summary>
        /// A missing request counts as failed.
        /// </summary>
        protected       override bool    IsSuccessDownload => !HasInnerException && !(request?.IsError() ?? true);
        protected       override string  ErrorDownload    => HasInnerException ? innerException?.Message : request?.error;
        protected       override ResultCode? ErrorCodeWhenDownload { get; set; } = null;

        public UWRequest(DownloadUrl url, string path, int resendCount) : base(url, Injector.Instance.Resolve<IPlatformTimeout>(), resendCount)
        {
            innerException = null;
            this.Path = path;
        }

        protected override bool SendRequest(string url)
        {
            // The previous attempt's error is cleared so a resend starts clean.
            innerException = null;
            ErrorCodeWhenDownload = null;
            handler = new WriteFileDownloadHandler(url, Path, OnDownloadReceivedError);
            // The error callback is the only thing that sets innerException, so an exception here
            // came from building the handler. It is reported as a file-initialize error in place
            // of the write error.
            if (HasInnerException)
            {
                this.ErrorCodeWhenDownload = ResultCode.ERROR_FILE_INITIALIZE;
                return false;
            }

            request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, handler, null);
            // The request does not free the handler when it is disposed, because Dispose closes
            // and disposes the handler separately.
            request.disposeDownloadHandlerOnDispose = false;
            // The send is not awaited; completion is read through isDone on each Update.
            request.SendWebRequest();
            return true;
        }

        private void OnDownloadReceivedError(Exception exception)
        {
            this.innerException = exception;
            this.ErrorCodeWhenDownload = ResultCode.ERROR_FILE_WRITE;
        }
        
        public override void Dispose()
        {
            try
            {
                handler?.Close();
                handler?.Dispose();
                request?.Dispose();
                // Nulling both fields makes status and progress fall back to their no-request
                // values, and a second Dispose does nothing.
                handler = null;
                request = null;
            }
            catch(NullReferenceException)
            { }
            catch(Exception e)
            {
                SmartDlLogger.Error($"Raise exception when Disposing : {e}");
            }
        }
    }
}
