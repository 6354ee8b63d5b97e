// Stand-in for the engine's web requests (UnityEngine.Networking): real HTTP through HttpClient.
// The transfer runs on a network thread; what it brings (status, content length, body chunks, the
// end) is handed to the download handler and to the polled values on the frame thread, in
// EngineLoop.RunFrame(), as the engine does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private readonly ConcurrentQueue<byte[]> chunks = new ConcurrentQueue<byte[]>();
        private CancellationTokenSource cancellation;
        private volatile bool transferEnded;
        private volatile int receivedStatus;
        private long receivedLength = -1;
        private string transferError;
        private bool lengthHandedOn;

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        /// <summary>Whole seconds; 0 waits forever.</summary>
        public int timeout { get; set; }

        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isError => isNetworkError;
        public ulong downloadedBytes { get; private set; }

        public float downloadProgress => isDone ? 1f : downloadHandler?.Progress ?? 0f;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public AsyncOperation SendWebRequest()
        {
            cancellation = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancellation.CancelAfter(TimeSpan.FromSeconds(timeout));
            }

            lock (EngineLoop.Sync)
            {
                EngineLoop.Requests.Add(this);
            }

            Task.Run(() => Transfer(cancellation.Token));
            return new AsyncOperation(() => isDone);
        }

        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        private async Task Transfer(CancellationToken token)
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data);
                }

                foreach (var header in headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        message.Content ??= new ByteArrayContent(new byte[0]);
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                using var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
                receivedLength = response.Content.Headers.ContentLength ?? -1;
                receivedStatus = (int)response.StatusCode;
                using var body = await response.Content.ReadAsStreamAsync();
                var buffer = new byte[64 * 1024];
                int read;
                while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    var chunk = new byte[read];
                    Array.Copy(buffer, chunk, read);
                    chunks.Enqueue(chunk);
                }
            }
            catch (OperationCanceledException)
            {
                transferError = "Request timeout";
            }
            catch (Exception e)
            {
                // Network failures carry HttpClient's exception text here, unlike Unity, which
                // reports its own texts such as "Cannot resolve destination host" or "Cannot
                // connect to destination host".
                transferError = e.InnerException?.Message ?? e.Message;
            }

            transferEnded = true;
        }

        /// <summary>Frame thread: hands on what the network thread brought since the last frame.</summary>
        internal void Pump()
        {
            if (isDone)
            {
                return;
            }

            bool ended = transferEnded;
            responseCode = receivedStatus;
            if (responseCode != 0 && !lengthHandedOn)
            {
                lengthHandedOn = true;
                if (receivedLength >= 0)
                {
                    downloadHandler?.OnContentLength((int)receivedLength);
                }
            }

            while (chunks.TryDequeue(out var chunk))
            {
                downloadedBytes += (ulong)chunk.Length;
                if (downloadHandler != null && !downloadHandler.OnData(chunk))
                {
                    Finish("Download handler aborted the request");
                    return;
                }
            }

            if (ended)
            {
                // An HTTP error gives only the status number here, as in "HTTP/1.1 404"; Unity
                // adds the reason phrase, as in "HTTP/1.1 404 Not Found".
                Finish(transferError ?? (isHttpError ? $"HTTP/1.1 {responseCode}" : null));
            }
        }

        private void Finish(string errorText)
        {
            cancellation?.Cancel();
            isNetworkError = errorText != null && !isHttpError;
            error = errorText;
            isDone = true;
            lock (EngineLoop.Sync)
            {
                EngineLoop.Requests.Remove(this);
            }
        }

        /// <summary>Aborts a request that still runs.</summary>
        public void Dispose()
        {
            cancellation?.Cancel();
            lock (EngineLoop.Sync)
            {
                EngineLoop.Requests.Remove(this);
            }

            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }

            uploadHandler?.Dispose();
        }
    }

    public class DownloadHandler : IDisposable
    {
        private int contentLength;
        private long received;

        public byte[] data => GetData();

        internal float Progress => GetProgress();

        internal void OnContentLength(int length)
        {
            contentLength = length;
            ReceiveContentLength(length);
        }

        internal bool OnData(byte[] chunk)
        {
            received += chunk.Length;
            return ReceiveData(chunk, chunk.Length);
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            return true;
        }

        protected virtual void ReceiveContentLength(int contentLength)
        {
        }

        protected virtual float GetProgress()
        {
            return contentLength > 0 ? (float)received / contentLength : 0f;
        }

        protected virtual byte[] GetData()
        {
            return null;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData()
        {
            return buffer.ToArray();
        }
    }

    public abstract class DownloadHandlerScript : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        /// <summary>
        /// Empty in this stub, unlike Unity, where disposing an upload handler frees the native
        /// buffer that holds its data.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
