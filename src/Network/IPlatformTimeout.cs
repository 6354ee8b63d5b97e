/*
 * Supplies the connect and read timeout limits as TimeSpan values.
 */
using System;

namespace Fenrivia.SmartDownloader.Network {
    interface IPlatformTimeout {
        TimeSpan ConnectTimeout { get; }
        TimeSpan ReadTimeout { get; }
    }
}
