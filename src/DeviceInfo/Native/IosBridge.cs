/*
 * Implements INativeBridge by forwarding every member to an external function declared in the
 * nested IosNativeBridge class and bound through DllImport to DllName. The six device-information
 * properties return the native IntPtr untouched, leaving the caller to read and interpret it. Disk
 * queries take a path string, and GetAvailableDiskSpace reports its figure through an out
 * parameter instead of its return value.
 */
using System;
using System.Runtime.InteropServices;

namespace Fenrivia.SmartDownloader.DeviceInfo.Native
{
    internal class IosBridge : INativeBridge
    {
        /// <summary>
        /// The special name "__Internal" makes DllImport resolve symbols from the running program
        /// image instead of a separate library.
        /// </summary>
        internal const string DllName = "__Internal";

        public IntPtr CountryCode
        {
            get { return IosNativeBridge.GetCountryCode(); }
        }

        public IntPtr OsVersion
        {
            get { return IosNativeBridge.GetOsVersion(); }
        }

        public IntPtr Language
        {
            get { return IosNativeBridge.GetLanguage(); }
        }

        public IntPtr Locale
        {
            get { return IosNativeBridge.GetLocale(); }
        }

        public IntPtr MobileCountry
        {
            get { return IosNativeBridge.GetMobileCountry(); }
        }

        public IntPtr MobileCarrier
        {
            get { return IosNativeBridge.GetMobileCarrier(); }
        }

        public IntPtr GetAvailableDiskSpace(string path, out long availableDiskSpace)
        {
            // The unchecked ulong-to-long cast turns a value above long.MaxValue into a negative
            // number.
            availableDiskSpace = (long)IosNativeBridge.GetAvailableFreeSpace(path);
            // Always zero; the out parameter carries the result.
            return IntPtr.Zero;
        }

        public bool CanDownloadToDisk(string path, long totalWillDownloadBytes)
        {
            return IosNativeBridge.CanDownloadToDisk(path, totalWillDownloadBytes);
        }

        private static class IosNativeBridge
        {
            [DllImport(IosBridge.DllName)]
            internal static extern IntPtr GetCountryCode();

            [DllImport(IosBridge.DllName)]
            internal static extern IntPtr GetOsVersion();

            [DllImport(IosBridge.DllName)]
            internal static extern IntPtr GetLanguage();

            [DllImport(IosBridge.DllName)]
            internal static extern IntPtr GetLocale();

            [DllImport(IosBridge.DllName)]
            internal static extern IntPtr GetMobileCountry();

            [DllImport(IosBridge.DllName)]
            internal static extern IntPtr GetMobileCarrier();

            [DllImport(IosBridge.DllName)]
            internal static extern ulong GetAvailableFreeSpace(string path);

            /// <summary>
            /// Without MarshalAs, the bool return uses the default four-byte marshaling.
            /// </summary>
            [DllImport(IosBridge.DllName)]
            internal static extern bool CanDownloadToDisk(string path, long totalWillDownloadBytes);
        }
    }
}
