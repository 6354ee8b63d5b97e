/*
 * Supplies connect and read timeouts by copying DownloadConfig's download timeout values once, at
 * construction, so later config changes aren't seen.
 */
using System;

namespace Fenrivia.SmartDownloader.Network
{
    internal class DefaultTimeout : IPlatformTimeout
    {
        public DefaultTimeout(DownloadConfig config)
        {
            this.ConnectTimeout = config.DownloadConnectTimeout;
            this.ReadTimeout = config.DownloadReadTimeout;
        }

        public TimeSpan ConnectTimeout { get; }

        public TimeSpan ReadTimeout { get; }
    }
}
