/*
 * Exposes device details and disk-space checks on Windows by calling a native library through
 * P/Invoke. Two nested classes declare the same entry points against the x86 and x64 builds of the
 * library. The constructor picks one of them by probing GetCountryCode and stores its type. Every
 * public member then looks up the chosen static method by name with reflection and invokes it, so
 * both nested classes must keep identical method names and signatures.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Fenrivia.SmartDownloader.DeviceInfo.Native {

	internal class WindowsBridge : INativeBridge {

		private class WindowsX86Bridge {

			private const string DllName = "smartdlnative_x86";

			[DllImport(DllName)]
			internal static extern IntPtr GetCountryCode();

			[DllImport(DllName)]
			internal static extern IntPtr GetOsVersion();

			[DllImport(DllName)]
			internal static extern IntPtr GetLanguage();

			[DllImport(DllName)]
			internal static extern IntPtr GetLocale();

			[DllImport(DllName, CharSet = CharSet.Unicode)]
			internal static extern ulong GetAvailableFreeSpace(string path);

			[DllImport(DllName, CharSet = CharSet.Unicode)]
			internal static extern bool CanDownloadToDisk(string path, long totalWillDownloadBytes);
		}

		private class WindowsX64Bridge {

			private const string DllName = "smartdlnative_x64";

			[DllImport(DllName)]
			internal static extern IntPtr GetCountryCode();

			[DllImport(DllName)]
			internal static extern IntPtr GetOsVersion();

			[DllImport(DllName)]
			internal static extern IntPtr GetLanguage();

			[DllImport(DllName)]
			internal static extern IntPtr GetLocale();

			[DllImport(DllName, CharSet = CharSet.Unicode)]
			internal static extern ulong GetAvailableFreeSpace(string path);

			[DllImport(DllName, CharSet = CharSet.Unicode)]
			internal static extern bool CanDownloadToDisk(string path, long totalWillDownloadBytes);
		}

		private Type _type;

		public WindowsBridge()
		{
			_type = GetTypeWithArchitecture();
		}

		private Type GetTypeWithArchitecture()
		{
			// In the Windows editor the x64 library is tried first and elsewhere the x86 one; the
			// other becomes the fallback.
			bool is64bit = Application.platform == RuntimePlatform.WindowsEditor;
			Type bridge = is64bit ? typeof(WindowsX64Bridge) : typeof(WindowsX86Bridge);
			Type fallbackBridge = is64bit ? typeof(WindowsX86Bridge) : typeof(WindowsX64Bridge);

			try
			{
				_ = (IntPtr)GetMethod(bridge, "GetCountryCode").Invoke(null, null);
				return bridge;
			}
			catch (Exception)
			{
				// If the fallback call also throws, the exception leaves the constructor, so no
				// bridge is created without a loadable library.
				_ = (IntPtr)GetMethod(fallbackBridge, "GetCountryCode").Invoke(null, null);
				return fallbackBridge;
			}
		}

		private MethodInfo GetMethod(Type type, string funcName)
		{
			return type.GetMethod(funcName, BindingFlags.NonPublic | BindingFlags.Static);
		}

		public IntPtr CountryCode => GetAndFallback("GetCountryCode");
		public IntPtr OsVersion => GetAndFallback("GetOsVersion");
		public IntPtr Language => GetAndFallback("GetLanguage");
		public IntPtr Locale => GetAndFallback("GetLocale");
		/// <summary>
		/// No mobile network data is read on this platform, so these return a zero pointer.
		/// </summary>
		public IntPtr MobileCountry => IntPtr.Zero;
		public IntPtr MobileCarrier => IntPtr.Zero;

        public IntPtr GetAvailableDiskSpace(string path, out long availableDiskSpace)
        {
			// The native unsigned value is cast to long; the returned pointer is always zero.
			availableDiskSpace = (long)CallBridge<ulong>("GetAvailableFreeSpace", new object[] { path });
			return IntPtr.Zero;
        }

        public bool CanDownloadToDisk(string path, long totalWillDownloadBytes)
        {
			return CallBridge<bool>("CanDownloadToDisk", new object[] { path, totalWillDownloadBytes });
		}

        private IntPtr GetAndFallback(string funcName)
        {
			return CallBridge<IntPtr>(funcName);
		}

		/// <summary>
		/// Invoke boxes the result, so T must match the native method's return type exactly or the
		/// unboxing cast throws; args must also match its parameter list.
		/// </summary>
		private T CallBridge<T>(string methodName, object[] args = null)
        {
			return (T)_type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }
	}

}
