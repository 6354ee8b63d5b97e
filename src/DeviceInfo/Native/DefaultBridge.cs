/*
 * Supplies device info on platforms other than Android and iOS by calling exported functions of a
 * native library through P/Invoke. String results come back as native pointers for NativeManager
 * to convert. Mobile country and carrier have no native source here, so they return IntPtr.Zero
 * and become empty strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Fenrivia.SmartDownloader.DeviceInfo.Native
{
    internal class DefaultBridge : INativeBridge
    {
        private const int SUCCESS = 0;

        public IntPtr CountryCode => DefaultNativeBridge.GetCountryCode();
        public IntPtr OsVersion => DefaultNativeBridge.GetOsVersion();
        public IntPtr Language => DefaultNativeBridge.GetLanguage();
        public IntPtr Locale => DefaultNativeBridge.GetLocale();
        public IntPtr MobileCountry => IntPtr.Zero;
        public IntPtr MobileCarrier => IntPtr.Zero;

        public IntPtr GetAvailableDiskSpace(string path, out long availableDiskSpace)
        {
            return DefaultNativeBridge.GetAvailableFreeSpace(path, out availableDiskSpace);
        }

        private static class DefaultNativeBridge
        {
            private const string DLL_NAME = "smartdlnative";

            [DllImport(DLL_NAME, EntryPoint = "GetCountryCode")]
            public static extern IntPtr GetCountryCode();

            [DllImport(DLL_NAME, EntryPoint = "GetOsVersion")]
            public static extern IntPtr GetOsVersion();

            [DllImport(DLL_NAME, EntryPoint = "GetLanguage")]
            public static extern IntPtr GetLanguage();

            [DllImport(DLL_NAME, EntryPoint = "GetLocale")]
            public static extern IntPtr GetLocale();

            /// <summary>
            /// CharSet.Unicode passes the path as UTF-16. The free space is written to the out
            /// value, and NativeManager reads the returned pointer as a Unicode string on Windows
            /// and as ANSI elsewhere.
            /// </summary>
            [DllImport(DLL_NAME, EntryPoint = "GetAvailableFreeSpace",
                CharSet = CharSet.Unicode)]
            public static extern IntPtr GetAvailableFreeSpace(string path, out long availableFreeSpace);
        }
    }
}
