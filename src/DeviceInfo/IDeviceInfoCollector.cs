/*
 * Read-only view of device, locale, network and identity details, each exposed as a string with no
 * setters or methods, so implementations decide when the values are gathered.
 */
namespace Fenrivia.SmartDownloader.DeviceInfo {
    interface IDeviceInfoCollector {
        string CountryCode { get; }
        string OsVersion { get; }
        string Language { get; }
        string Locale { get; }
        string OsType { get; }
        string DeviceName { get; }
        string MobileCountry { get; }
        string MobileCarrier { get; }
        string IpAddress { get; }
        string DeviceId { get; }
        string InstallationId { get; }
    }
}
