/*
 * A small JSON REST helper built on UnityWebRequest. Get and Post start a coroutine on the
 * Dispatcher and return at once. Each coroutine builds the request, applies a 20-second timeout
 * through reflection, sets a JSON Content-Type and waits for Send. It then calls the callback once
 * with a success flag, the status code, a RestError and the response bytes. The callback runs
 * inside the using block, before the request is disposed.
 */
using System;
using System.Collections;
using System.Reflection;
using Fenrivia.SmartDownloader.Concurrent;
using UnityEngine.Networking;

namespace Fenrivia.SmartDownloader.Network
{
    internal static class RestApi
    {
        /// <summary>
        /// This value is in seconds and is passed to the request's timeout property.
        /// </summary>
        internal const int TimeoutSeconds = 20;

        /// <summary>
        /// The property is looked up on the first request and reused after that.
        /// </summary>
        private static PropertyInfo _timeoutPropertyInfo;

        internal class RestError
        {
            internal string Url { get; set; }
            internal string Error { get; set; }

            public RestError(string url, string error)
            {
                Url = url;
                Error = error;
            }

            public override string ToString()
            {
                return $"{nameof(Url)}: {Url}, {nameof(Error)}: {Error}";
            }
        }

        internal delegate void OnReceive(bool isSuccess, int statusCode, RestError error, byte[] data);

        internal static void Get(string url, OnReceive callback)
        {
            // Unity runs the coroutine on the main thread, so the callback arrives there on a
            // later frame.
            Dispatcher.Instance.StartCoroutine(RequestGet(url, callback));
        }

        internal static void Post(string url, byte[] data, OnReceive callback)
        {
            Dispatcher.Instance.StartCoroutine(RequestPost(url, data, callback));
        }

        private static IEnumerator RequestGet(string url, OnReceive callback)
        {
            using (var request = UnityWebRequest.Get(url))
            {
                SetTimeout(request, TimeoutSeconds);

                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.Send();

                // A RestError is built even on success, with the request's error text, which may
                // be null.
                callback?.Invoke(
                    !request.isError,
                    (int) request.responseCode,
                    new RestError(url, request.error),
                    request.downloadHandler.data);
            }
        }

        private static IEnumerator RequestPost(string url, byte[] data, OnReceive callback)
        {
            // Post sets a raw upload handler for the body and a buffer download handler, so the
            // response bytes can be read afterwards.
            using (var request = new UnityWebRequest(url, "POST")
            {
                uploadHandler = new UploadHandlerRaw(data),
                downloadHandler = new DownloadHandlerBuffer()
            })
            {
                SetTimeout(request, TimeoutSeconds);

                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.Send();

                callback?.Invoke(
                    !request.isError,
                    (int) request.responseCode,
                    new RestError(url, request.error),
                    request.downloadHandler.data);
            }
        }

        private static void SetTimeout(UnityWebRequest request, int timeout)
        {
            try
            {
                // The property is found by name. If it is missing, GetProperty returns null, the
                // next line does nothing and the request keeps its default timeout.
                _timeoutPropertyInfo =
                    _timeoutPropertyInfo ?? typeof(UnityWebRequest).GetProperty("timeout");

                // Any exception from the lookup or the assignment is swallowed below, so the
                // request still goes out without the timeout.
                _timeoutPropertyInfo?.SetValue(request, timeout, null);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
