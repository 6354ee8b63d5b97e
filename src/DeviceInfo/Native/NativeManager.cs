/*
 * Picks one platform bridge on first use and turns the pointers that bridge returns into managed
 * strings. The bridge is kept in a static field, so every later read goes through the same
 * instance.
 */
using System;
using System.Reflection;
using UnityEngine;
using System.Runtime.InteropServices;

namespace Fenrivia.SmartDownloader.DeviceInfo.Native
{
    internal static class NativeManager
    {
        public const string COMMON_DLL_NAME = "smartdlnative";

        private static INativeBridge bridge;

        private static INativeBridge NativeBridge
        {
            get
            {
                // On iOS the bridge is created by reflection from an assembly and a type looked up
                // by name, so a missing assembly or type makes this getter throw. Android and
                // every other platform use bridges from this assembly.
                if (bridge == null)
                {
                    switch (Application.platform)
                    {
                        case RuntimePlatform.IPhonePlayer:
                            bridge = (INativeBridge)Activator.CreateInstance(Assembly.Load("SmartDLClient.iOS").GetType("Fenrivia.SmartDownloader.DeviceInfo.Native.IosBridge"));
							break;
                        case RuntimePlatform.Android:
                            bridge = new AndroidBridge();
                            break;
                        default:
                            bridge = new DefaultBridge();
                            break;
                    }
                }

                return bridge;
            }
        }

        public static string ToString(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return string.Empty;
            }

            // On Android the pointer is a JNI string reference that is read and then deleted at
            // once, so each pointer can be converted only once.
            if (Application.platform == RuntimePlatform.Android)
            {
                var text = AndroidJNI.GetStringUTFChars(ptr);
                // The Java string is a local reference, released once it is read.
                AndroidJNI.DeleteLocalRef(ptr);
                return text;
            }

			return Marshal.PtrToStringAnsi(ptr);
        }

        public static string CountryCode => ToString(NativeBridge.CountryCode);
        public static string OsVersion => ToString(NativeBridge.OsVersion);
        public static string Language => ToString(NativeBridge.Language);
        public static string Locale => ToString(NativeBridge.Locale);
        public static string MobileCountry => ToString(NativeBridge.MobileCountry);
        public static string MobileCarrier => ToString(NativeBridge.MobileCarrier);

        /// <summary>
        /// The bytes come from the out value and the returned text from the bridge. On Windows the
        /// text is read as UTF-16, so a zero pointer there gives null instead of an empty string.
        /// </summary>
        public static string GetAvailableDiskSpace(string path, out long availableDiskSpace)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return Marshal.PtrToStringUni(NativeBridge.GetAvailableDiskSpace(path, out availableDiskSpace));
                default:
                    return ToString(NativeBridge.GetAvailableDiskSpace(path, out availableDiskSpace));
            }
        }
    }
}
