/*
 * Streams an HTTP response body straight into a file as Unity's networking hands over each chunk,
 * tracking bytes written against the announced length for progress. Failures to open or write the
 * file are logged, queued as error logs and passed to onReceiveError. The owner must call Close to
 * release the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;

namespace Fenrivia.SmartDownloader.Network
{
    internal class WriteFileDownloadHandler : DownloadHandlerScript
    {
        private static readonly string TAG = typeof(WriteFileDownloadHandler).Name;

        private readonly Action<Exception> onReceiveError;

        private readonly string url;
        private readonly string path;
        private readonly Stream fileStream;
        private int currentDownloadBytes = 0;
        private int expectedLength = 0;

        public WriteFileDownloadHandler(string url, string path, Action<Exception> onReceiveError)
        {
            this.url = url;
            this.path = path;
            this.onReceiveError = onReceiveError;
            try
            {
                // FileMode.Create truncates any existing file at this path; on failure the
                // constructor reports the error instead of throwing.
                fileStream = new FileStream(path, FileMode.Create);
            }
            catch (Exception e)
            {
                SmartDlLogger.Error(TAG, e);
                SmartDlLogSender.EnqueueErrorLog(TAG, "Fail to create a file : " + Path.GetFileName(path), e, new Dictionary<string, string> { ["url"] = url, ["path"] = path });

                onReceiveError?.Invoke(e);
            }
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            try
            {
                fileStream.Write(data, 0, dataLength);
                currentDownloadBytes += dataLength;
                return true;
            }
            catch (Exception e)
            {
                SmartDlLogger.Error("Exception when downloading a file : " + e.Message);
                SmartDlLogSender.EnqueueErrorLog(TAG, "Exception when downloading a file", e, new Dictionary<string, string> { ["url"] = url, ["path"] = path });

                onReceiveError?.Invoke(e);
                // Returning false tells Unity to stop the download after a write failure.
                return false;
            }
        }

        protected override void ReceiveContentLength(int contentLength)
        {
            expectedLength = contentLength;
        }

        protected override float GetProgress()
        {
            // A zero expected length means unknown, so progress stays 0; e.g. 256 of 1024 bytes
            // gives 0.25.
            return expectedLength == 0 ? 0 : (float)currentDownloadBytes / expectedLength;
        }

        /// <summary>
        /// Null-conditional, so it does nothing when the stream was never created.
        /// </summary>
        public void Close()
        {
            fileStream?.Dispose();
        }
    }
}
