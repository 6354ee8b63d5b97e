/*
 * Tells whether the app is running on Android, using Unity's Application.platform.
 */
using UnityEngine;
using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace Fenrivia.SmartDownloader.Util
{
    internal static class PlatformUtil
    {
        public static bool IsAndroidPlatform()
        {
            return Application.platform == RuntimePlatform.Android;
        }
    }
}
