/*
 * Builds the full download address for one file from a CDN base, a service name, a root path and a
 * file name. It can also fail over between the CDN's main and sub hosts. The CDN URL is cloned at
 * construction, so a failover here changes only this download's copy.
 */
using System;
using System.Text;

using Fenrivia.SmartDownloader.Util;


namespace Fenrivia.SmartDownloader.Models.Network
{
    internal class DownloadUrl
    {
        private readonly CdnUrl cdnUrl;
        private readonly string serviceName;
        private readonly string rootPath;
        private readonly string filename;

        private string EncodePath
        {
            get
            {
                var builder = new StringBuilder();
                // Empty segments from leading, trailing or doubled slashes are dropped, and each
                // remaining segment is escaped alone so the slashes stay. For example, rootPath "a
                // b//c/" with filename "x.bin" yields "/a%20b/c/x.bin".
                string[] directories = this.rootPath.Split('/');
                for (var i = 0; i < directories.Length; i++)
                {
                    if (!String.IsNullOrEmpty(directories[i]))
                    {
                        builder.Append('/');
                        builder.Append(Uri.EscapeDataString(directories[i]));
                    }
                }

                builder.Append('/');
                builder.Append(Uri.EscapeDataString(this.filename));
                return builder.ToString();
            }
        }

        public DownloadUrl(CdnUrl cdnUrl, string serviceName, string rootPath, string filename)
        {
            this.cdnUrl = (CdnUrl)cdnUrl.Clone();
            this.serviceName = serviceName;
            this.rootPath = rootPath;
            this.filename = filename;
        }

        public string ToUrl()
        {
            // The encoded path already begins with a slash, so plain concatenation joins it.
            return UrlUtil.Combine(cdnUrl.ToUrl(), serviceName) + this.EncodePath;
        }

        public void FailOver()
        {
            cdnUrl.FailOver();
            SmartDlLogger.Trace(() => $"[{nameof(DownloadUrl)}][FailOver][Type:{cdnUrl.CurrentUrlType}][Url:{ToUrl()}]");
        }
    }
}
