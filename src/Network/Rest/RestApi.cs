/*
 * Sends GET and POST requests through UnityWebRequest as coroutines and hands each outcome to a
 * callback as a RestResult. Requests run on the shared dispatcher's coroutine host unless a caller
 * passes its own MonoBehaviour. The retry variants resend on failure up to a given count, and a
 * resend callback may change Url between attempts. A timeout of 50 seconds by default is applied
 * to each request through reflection.
 */
using System;
using System.Collections;
using System.Reflection;

using UnityEngine;
using UnityEngine.Networking;

using Fenrivia.SmartDownloader.Concurrent;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Network.Rest
{
    internal class RestApi
    {
        public delegate void OnReceive(RestResult result);
        public delegate void OnResend(RestApi restApi);
        
        /// <summary>
        /// Truncated to whole seconds when applied, so 2.9 s becomes 2.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromSeconds(50);
        
        /// <summary>
        /// Shared by all instances once the lookup finds the property; while it is null, no timeout
        /// is set.
        /// </summary>
        private static PropertyInfo _timeoutPropertyInfo;

        public string Url { get; set; }
        
        public RestApi(string url)
        {
            Url = url;
        }

        public void SetTimeout(TimeSpan timeout)
        {
            this.timeout = timeout;
        }
        
        public void Get(OnReceive callback)
        {
            Dispatcher.Instance.StartCoroutine(RequestGet(Url, callback));
        }

        /// <summary>
        /// With retryCount 2, a failing GET is sent up to three times. The callback runs once, with
        /// the first success or the last failure.
        /// </summary>
        public void GetWithRetry(int retryCount, OnReceive callback, OnResend resendCallback = null)
        {
            Dispatcher.Instance.StartCoroutine(RequestGet(Url, result =>
            {
                if (result.IsSuccess || retryCount <= 0)
                {
                    callback?.Invoke(result);
                    return;
                }

                // Url is captured before the resend callback so the trace can show the address
                // before and after that callback changes it.
                string originalUrl = Url;
                resendCallback?.Invoke(this);
                SmartDlLogger.Trace(() => $"[Resend(GET)(RetryCount:{retryCount})]\n" +
                                          $"[Original:{originalUrl}]\n" +
                                          $"[Changed:{Url}]");
                // The recursive call reads Url again, so the next attempt uses whatever the resend
                // callback set.
                GetWithRetry(retryCount - 1, callback, resendCallback);
            }));
        }

        public void Post(byte[] data, OnReceive callback)
        {
            Dispatcher.Instance.StartCoroutine(RequestPost(Url, data, callback));
        }
        
        public void Post(MonoBehaviour monoBehaviour, byte[] data, OnReceive callback)
        {
            // The coroutine runs on the given MonoBehaviour instead of the dispatcher, tying the
            // request to that object.
            monoBehaviour.StartCoroutine(RequestPost(Url, data, callback));
        }

        /// <summary>
        /// Works like GetWithRetry and sends the same data bytes on every attempt.
        /// </summary>
        public void PostWithRetry(byte[] data, int retryCount, OnReceive callback, OnResend resendCallback = null)
        {
            Dispatcher.Instance.StartCoroutine(RequestPost(Url, data, result =>
            {
                if (result.IsSuccess || retryCount <= 0)
                {
                    callback?.Invoke(result);
                    return;
                }
                
                resendCallback?.Invoke(this);
                PostWithRetry(data, retryCount - 1, callback, resendCallback);
            }));
        }

        private IEnumerator RequestGet(string url, OnReceive callback)
        {
            using UnityWebRequest request = UnityWebRequest.Get(url);
            SetTimeout(request, (int)timeout.TotalSeconds);
            request.SetRequestHeader("Content-Type", "application/json");
            
            yield return request.SendWebRequest();
            
            // The response code is read for failures too, so a failed result still carries
            // whatever status arrived.
            int statusCode = (int)request.responseCode;
            RestResult result = request.IsError()
                                    ? RestResult.Failure(statusCode: statusCode, url: url, error: request.error)
                                    : RestResult.Success(statusCode: statusCode, url: url, data: request.downloadHandler.data);
            callback?.Invoke(result);
        }

        private IEnumerator RequestPost(string url, byte[] data, OnReceive callback)
        {
            using UnityWebRequest request = new UnityWebRequest(url, "POST")
            {
                uploadHandler = new UploadHandlerRaw(data),
                downloadHandler = new DownloadHandlerBuffer(),
            };
            
            SetTimeout(request, (int)timeout.TotalSeconds);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();
            
            int statusCode = (int)request.responseCode;
            RestResult result = request.IsError()
                                    ? RestResult.Failure(statusCode: statusCode, url: url, error: request.error)
                                    : RestResult.Success(statusCode: statusCode, url: url, data: request.downloadHandler.data);
            callback?.Invoke(result);
        }

        private static void SetTimeout(UnityWebRequest request, int timeout)
        {
            try
            {
                // The property is looked up once, and later calls reuse the cached PropertyInfo.
                if(_timeoutPropertyInfo == null)
                {
                    _timeoutPropertyInfo = typeof(UnityWebRequest).GetProperty("timeout");
                }
                _timeoutPropertyInfo?.SetValue(request, timeout, null);
            }
            catch (Exception) { }
        }
    }
}
