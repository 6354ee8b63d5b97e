/*
 * Supplies device info on Android by calling static methods of a Java class over JNI. Each string
 * property returns a raw local reference to a Java string, and NativeManager.ToString reads that
 * reference and then deletes it, so each pointer must go there exactly once. Disk space is read
 * through Unity's AndroidJavaClass wrapper instead.
 */
using System;
using UnityEngine;

namespace Fenrivia.SmartDownloader.DeviceInfo.Native
{
    internal class AndroidBridge : INativeBridge
    {
        public IntPtr CountryCode => AndroidNativeBridge.GetCountryCode();
        public IntPtr OsVersion => AndroidNativeBridge.GetOsVersion();
        public IntPtr Language => AndroidNativeBridge.GetLanguage();
        public IntPtr Locale => AndroidNativeBridge.GetLocale();
        public IntPtr MobileCountry => AndroidNativeBridge.GetMobileCountry();
        public IntPtr MobileCarrier => AndroidNativeBridge.GetMobileCarrier();

        /// <summary>
        /// The free space comes back through the out value, and returning IntPtr.Zero makes
        /// NativeManager turn the text part into an empty string.
        /// </summary>
        public IntPtr GetAvailableDiskSpace(string path, out long availableDiskSpace)
        {
            availableDiskSpace = AndroidNativeBridge.AvailableSpace(path);
            return IntPtr.Zero;
        }

        private static class AndroidNativeBridge
        {
            private const string CLASS_NAME = "com.privilix.smartdl.SmartDLClient";

            private static AndroidJavaObject unityActivity = null;

            private const string COUNTRY_CODE = "getCountryCode";
            private const string OS_VERSION = "getOsVersion";
            private const string LANGUAGE = "getLanguage";
            private const string LOCALE = "getLocale";
            private const string MOBILE_COUNTRY = "getMobileCountry";
            private const string MOBILE_CARRIER = "getMobileCarrier";
            private const string AVAILABLE_SPACE = "getAvailableSpace";

            /// <summary>
            /// JNI expects slash-separated class names, hence the Replace. The method id is looked
            /// up as static with a String return type, and the arguments become a jvalue array. The
            /// finally block frees that array and the class reference whether or not the call
            /// throws, so only the returned string reference outlives the call.
            /// </summary>
            private static IntPtr Call(string methodName, params object[] jParams)
            {
                IntPtr jClass = AndroidJNI.FindClass(CLASS_NAME.Replace('.', '/'));
                IntPtr jMethod = AndroidJNIHelper.GetMethodID<string>(jClass, methodName, jParams, true);
                jvalue[] jArgs = AndroidJNIHelper.CreateJNIArgArray(jParams);
                try
                {
                    return AndroidJNI.CallStaticObjectMethod(jClass, jMethod, jArgs);
                }
                finally
                {
                    AndroidJNIHelper.DeleteJNIArgArray(jParams, jArgs);
                    AndroidJNI.DeleteLocalRef(jClass);
                }
            }

            /// <summary>
            /// The current activity is fetched from UnityPlayer on first use and cached in a static
            /// field, and the UnityPlayer class wrapper is disposed right away.
            /// </summary>
            private static AndroidJavaObject UnityActivity
            {
                get
                {
                    if (unityActivity == null)
                    {
                        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                        {
                            unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        }
                    }
                    return unityActivity;
                }
            }

            public static IntPtr GetCountryCode()
            {
                // Country code, mobile country and mobile carrier pass the activity as their only
                // argument, while the other lookups take no argument.
                return Call(COUNTRY_CODE, new object[] { UnityActivity });
            }

            public static IntPtr GetOsVersion()
            {
                return Call(OS_VERSION);
            }

            public static IntPtr GetLanguage()
            {
                return Call(LANGUAGE);
            }

            public static IntPtr GetLocale()
            {
                return Call(LOCALE);
            }

            public static IntPtr GetMobileCountry()
            {
                return Call(MOBILE_COUNTRY, new object[] { UnityActivity });
            }

            public static IntPtr GetMobileCarrier()
            {
                return Call(MOBILE_CARRIER, new object[] { UnityActivity });
            }

            public static long AvailableSpace(string path)
            {
                using (var clazz = new AndroidJavaClass(CLASS_NAME))
                {
                    return clazz.CallStatic<long>(AVAILABLE_SPACE, new object[] { path });
                }
            }
        }
    }
}
