// Stand-in declarations of the engine's Android-only calls, so that the library compiles; the
// Android bridge is not reached on this platform, and each call says so.
using System;

namespace UnityEngine
{
    public struct jvalue
    {
        public IntPtr l;
    }

    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) => throw new PlatformNotSupportedException("Android only");

        public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => throw new PlatformNotSupportedException("Android only");

        public static string GetStringUTFChars(IntPtr str) => throw new PlatformNotSupportedException("Android only");

        public static void DeleteLocalRef(IntPtr obj) => throw new PlatformNotSupportedException("Android only");
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID<ReturnType>(IntPtr jclass, string methodName, object[] args, bool isStatic) => throw new PlatformNotSupportedException("Android only");

        public static jvalue[] CreateJNIArgArray(object[] args) => throw new PlatformNotSupportedException("Android only");

        public static void DeleteJNIArgArray(object[] args, jvalue[] jniArgs) => throw new PlatformNotSupportedException("Android only");
    }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// Empty in this stub, unlike Unity, where Dispose releases the reference to the Java
        /// object that the AndroidJavaObject holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) => throw new PlatformNotSupportedException("Android only");

        public FieldType GetStatic<FieldType>(string fieldName) => throw new PlatformNotSupportedException("Android only");

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => throw new PlatformNotSupportedException("Android only");
    }
}
