/*
 * Base class for a timed, resendable file download. Subclasses start the transfer and report its
 * state, and this class adds a connect/read timeout, failover to the other CDN host and a bounded
 * number of resends. Send starts a request and its timer. The caller then calls Update each tick,
 * which feeds byte progress into the timer and, once the request is done, turns it into a
 * complete, resend or error result. A resend disposes the old transfer, deletes the partial file
 * and fails over the URL before sending again.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.Injection;
using Fenrivia.SmartDownloader.Models.Network;
using Fenrivia.SmartDownloader.Util;
using Fenrivia.SmartDownloader.Services;

namespace Fenrivia.SmartDownloader.Network
{
    internal abstract class TimeoutRequestBase : IDownloadRequest, IDisposable
    {
        private static readonly string TAG = typeof(TimeoutRequestBase).Name;

        /// <summary>
        /// Kept so logs can report retries used as initial minus remaining.
        /// </summary>
        private readonly int              initialResendCount;
        private          int              resendCount;
        private          INetworkExpirable timeout;
        private          bool             isSending            = false;
        /// <summary>
        /// Byte count seen on the previous tick. It is zero until bytes arrive, which is how the
        /// first arrival is detected.
        /// </summary>
        private          long             prevDownloadBytes    = 0;

        public abstract void Dispose();
        public abstract int        StatusCode      { get; }
        public abstract float      Progress        { get; }
        public abstract long       DownloadedBytes { get; }
        public          DownloadUrl       Url             { get; set; }
        public abstract string     Path            { get; }
        protected abstract bool           IsSuccessDownload { get; }
        protected abstract bool           IsDoneDownload    { get; }
        protected abstract string         ErrorDownload     { get; }
        protected abstract ResultCode? ErrorCodeWhenDownload { get; set; }
        protected abstract bool           SendRequest(string url);

        /// <summary>
        /// An expired timer overrides a finished transfer, so a transfer that finishes after expiry
        /// still counts as a failure.
        /// </summary>
        public    bool           IsSuccess        => !IsExpired && IsSuccessDownload;
        private   bool           IsExpired        => timeout.IsExpired;
        public    bool           IsDone           => IsExpired || IsDoneDownload;
        /// <summary>
        /// Whenever the timer has expired, the timeout message replaces the transport error.
        /// </summary>
        public    string         Error            => IsExpired ? ResultMessage.TIMEOUT : ResultMessage.DownloadNetworkError(ErrorDownload);

        public TimeoutRequestBase(DownloadUrl url, IPlatformTimeout timeout, int resendCount)
        {
            this.initialResendCount = resendCount;
            this.resendCount        = resendCount;
            // Each request owns its own timer, built from the injected clock and the given
            // platform timeouts.
            this.timeout            = new NetworkTimeout(Injector.Instance.Resolve<IClock>(), timeout);
            this.Url                = url;
        }

        public bool Send()
        {
            // A second Send while a request is in flight is refused.
            if (isSending)
                return false;

            string url = Url.ToUrl();
            // When the subclass cannot start, isSending stays false and no timer runs.
            if (!SendRequest(url))
            {
                return false;
            }

            isSending = true;
            StartTimeout();
            return true;
        }

        public bool ResendGet()
        {
            // Per-attempt state is reset and the old transfer disposed. The partial file is
            // removed before switching host, so the next attempt writes from scratch.
            if (resendCount > 0)
            {
                isSending = false;
                prevDownloadBytes = 0;
                resendCount--;
                Dispose();
                if (File.Exists(Path))
                    File.Delete(Path);
                Url.FailOver();
                // Returns Send's result, so this can be false even though one resend was used up.
                return Send();
            }

            return false;
        }

        public void OnPaused(bool isPaused)
        {
            if (isPaused)
            {
                this.timeout.Pause();
            }
            else
            {
                this.timeout.Resume();
            }
        }

        public DownloadUpdateResult Update()
        {
            // The timer is updated before IsDone is read, so bytes that arrived this tick extend
            // the window first.
            bool isReceivedBytes = UpdateTimeoutAndIsReceivedBytes();
            this.OnUpdate();

            bool isDone = true;
            if (IsDone)
            {
                try
                {
                    int statusCode = StatusCode;
                    // An error status code beats a successful transfer, so a body downloaded in
                    // full with an error status is still a failure.
                    if (IsSuccess && !HttpUtils.IsErrorStatusCode(StatusCode))
                    {
                        return DownloadUpdateResult.CompleteDownload();
                    }
                    else
                    {
                        // The message is the HTTP status text for an error status code. Otherwise
                        // it is the timeout or network message from Error.
                        string error = HttpUtils.IsErrorStatusCode(statusCode)
                                       ? ResultMessage.HttpError(statusCode)
                                       : Error;
                        
                        this.LogDownloadError(statusCode, error);
                        
                        // Result code precedence is HTTP status first, then an error recorded by
                        // the subclass, then the timeout phase that expired. If none applies, the
                        // code stays raw-socket error.
                        ResultCode resultCode = ResultCode.ERROR_RAW_SOCKET;
                        if( HttpUtils.IsErrorStatusCode(StatusCode) )
                        {
                            resultCode = ResultCode.ERROR_HTTP_STATUS_CODE;
                        }
                        else if( this.ErrorCodeWhenDownload.HasValue )
                        {
                            resultCode = this.ErrorCodeWhenDownload.Value;
                        }
                        else if( this.IsExpired == true )
                        {
                            switch( this.timeout.TimeoutType )
                            {
                                case TimeoutType.CONNECT:
                                    resultCode = ResultCode.ERROR_SOCKET_CONNECT_TIMEOUT;
                                    break;
                                case TimeoutType.READ:
                                    resultCode = ResultCode.ERROR_SOCKET_TIMEOUT;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // After a resend starts, isDone is set false so the finally block does not
                        // dispose the new transfer.
                        if (ResendGet())
                        {
                            isDone = false;
                            // Each retry is counted with the code that caused it.
                            ProgressService.Instance.IncrementRetryCount(resultCode);
                            return DownloadUpdateResult.ResendDownload();
                        }

                        return DownloadUpdateResult.ErrorDownload(new DownloadUpdateError(resultCode, error));
                    }
                }
                finally
                {
                    // This runs on every done path, including the returns above. Dispose is
                    // skipped only when a resend started, because ResendGet already disposed the
                    // old transfer.
                    isSending = false;
                    if (isDone)
                    {
                        Dispose();
                    }
                }
            }

            // Reached only while the request is still running.
            return DownloadUpdateResult.ProgressDownload(isReceivedBytes);
        }

        private void LogDownloadError(int statusCode, string error)
        {
            static string FailToDownloadFilePrefix(string downloadUrl)
            {
                return $"Fail to download : {downloadUrl}";
            }
            
            // Counts retries used so far. With 3 initial resends and 1 left, retryCount is 2.
            int retryCount = this.initialResendCount - this.resendCount;
            // The message is built in a lambda, so it is formatted only if the trace is actually
            // written.
            SmartDlLogger.Trace(() => "[Error]\n" +
                                      $"Url : {Url.ToUrl()}\n" +
                                      $"IsSuccess : {IsSuccess}\n" +
                                      $"StatusCode : {statusCode}\n" +
                                      $"Error : {error}\n" +
                                      $"Download Bytes : {DownloadedBytes}\n" +
                                      $"Progress : {Progress}\n" +
                                      $"RetryCount : {retryCount}\n" +
                                      $"TimeoutInfo : {timeout}");
            // The same details are also queued as an error log, with each value in its own custom
            // field.
            SmartDlLogSender.EnqueueErrorLog(
                tag: TAG,
                body: FailToDownloadFilePrefix(Url.ToUrl()),
                customFields: new Dictionary<string, string>
                {
                    { "url", Url.ToUrl() },
                    { "statusCode", statusCode.ToString() },
                    { "errorMessage", error},
                    { "downloadBytes", DownloadedBytes.ToString() },
                    { "retryCount", retryCount.ToString()},
                    { "timeoutInfo", timeout.ToString()}
                });
        }

        /// <summary>
        /// Hook for subclasses, called every tick after the timer update and before the done check.
        /// </summary>
        protected virtual void OnUpdate()
        { }

        private bool UpdateTimeoutAndIsReceivedBytes()
        {
            long currentDownloadBytes = DownloadedBytes;
            float downloadProgress    = Progress;

            // Bytes count as received only when the byte count grew since the last tick.
            bool isReceivedBytes = currentDownloadBytes > prevDownloadBytes;
            // At full progress the window is only refreshed, and the connect-to-read switch is
            // skipped.
            bool isLoadingComplete = Mathf.Approximately(downloadProgress, 1);
            if (isLoadingComplete)
            {
                timeout.Invalidate();
                return isReceivedBytes;
            }
            else if(prevDownloadBytes <= 0 && currentDownloadBytes > 0)
            {
                timeout.OnConnect();
            }
            
            // Each growth refreshes the read window, so only a stall longer than the read timeout
            // expires.
            if (isReceivedBytes)
            {
                prevDownloadBytes = currentDownloadBytes;
                timeout.Invalidate();
            }

            return isReceivedBytes;
        }

        public void ClearTimeoutForce()
        {
            // Refreshes the window unless it already expired; an expired request stays expired.
            timeout.Invalidate();
        }

        private void StartTimeout()
        {
            timeout.Start();
        }
    }
}
