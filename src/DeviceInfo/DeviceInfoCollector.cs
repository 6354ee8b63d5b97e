/*
 * Gathers device and locale details for the downloader. Locale and carrier values come from the
 * platform's native bridge through NativeManager on every property read. Platform, model and
 * device id come from Unity, and the IP address comes from a DNS lookup of the local host. An
 * installation id is created once and kept in PlayerPrefs.
 */
using System.Net;
using System.Net.Sockets;
using Fenrivia.SmartDownloader.Util;
using Fenrivia.SmartDownloader.DeviceInfo.Native;
using UnityEngine;

namespace Fenrivia.SmartDownloader.DeviceInfo
{
    internal class DeviceInfoCollector : IDeviceInfoCollector
    {
        private const string INSTALLATION_ID_KEY = "fenrivia.smartdl.sdk.installationid";

        /// <summary>
        /// None of these values is cached here: each read calls the native layer again, and a zero
        /// native pointer arrives as an empty string.
        /// </summary>
        public string CountryCode => NativeManager.CountryCode;
        public string OsVersion => NativeManager.OsVersion;
        public string Language => NativeManager.Language;
        public string Locale => NativeManager.Locale;
        public string OsType => OsTypeString(Application.platform);
        public string DeviceName => SystemInfo.deviceModel;
        public string MobileCountry => NativeManager.MobileCountry;
        public string MobileCarrier => NativeManager.MobileCarrier;
        /// <summary>
        /// Returns the first IPv4 address resolved for the local host name and skips IPv6 entries.
        /// It returns an empty string when the host name is empty, nothing resolves, no IPv4
        /// address exists, or any exception is thrown.
        /// </summary>
        public string IpAddress
        {
            get
            {
                try
                {
                    string hostName = Dns.GetHostName();
                    if (string.IsNullOrEmpty(hostName))
                    {
                        return string.Empty;
                    }
                    IPAddress[] ips = Dns.GetHostAddresses(hostName);
                    if (ips.Length == 0)
                    {
                        return string.Empty;
                    }
                    string ipv4Address = string.Empty;
                    foreach (IPAddress ip in ips)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipv4Address = ip.ToString();
                            break;
                        }
                    }

                    return ipv4Address;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        public string DeviceId => SystemInfo.deviceUniqueIdentifier;
        public string InstallationId
        {
            get
            {
                // On the first read the id is generated as the MD5 hash of a fresh GUID string and
                // saved at once, so later reads, even after a restart, return the same value while
                // the PlayerPrefs entry exists.
                string installationId = PlayerPrefs.GetString(INSTALLATION_ID_KEY, string.Empty);
                if (string.IsNullOrEmpty(installationId))
                {
                    installationId = HashUtil.CalculateMd5(System.Guid.NewGuid().ToString());
                    PlayerPrefs.SetString(INSTALLATION_ID_KEY, installationId);
                    PlayerPrefs.Save();
                }

                return installationId;
            }
        }

        /// <summary>
        /// Editor and player builds of the same OS map to one name; Linux and every other platform
        /// report "Unknown".
        /// </summary>
        private static string OsTypeString(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "MacOS";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Leaves out DeviceId and InstallationId; reading IpAddress here performs a DNS lookup.
        /// </summary>
        public override string ToString()
        {
            return "CountryCode: " + CountryCode + ", OsVersion: " + OsVersion + ", Language: " + Language + ", " +
                "Locale: " + Locale + ", OsType: " + OsType + ", DeviceName: " + DeviceName + ", " +
                "MobileCountry: " + MobileCountry + ", MobileCarrier: " + MobileCarrier + ", IpAddress: " + IpAddress;
        }
    }
}
