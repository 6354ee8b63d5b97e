/*
 * Native source of device details. Each property returns a raw IntPtr rather than a string, and
 * disk space comes back through an out long alongside a returned pointer.
 */
using System;

namespace Fenrivia.SmartDownloader.DeviceInfo.Native {
    internal interface INativeBridge {
        IntPtr CountryCode { get; }
        IntPtr OsVersion { get; }
        IntPtr Language { get; }
        IntPtr Locale { get; }
        IntPtr MobileCountry { get; }
        IntPtr MobileCarrier { get; }
        IntPtr GetAvailableDiskSpace(string path, out long availableDiskSpace);
    }
}
