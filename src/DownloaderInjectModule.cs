/*
 * Registers the downloader's services with the shared injector: a device info collector, the
 * statistics service as a singleton, a Unity-backed clock, and a timeout policy built from the
 * download config. Because the timeout policy needs a config, registration happens through
 * Register with a config in hand rather than in the constructor.
 */
using Fenrivia.SmartDownloader.DeviceInfo;
using Fenrivia.SmartDownloader.Injection;
using Fenrivia.SmartDownloader.Network;
using Fenrivia.SmartDownloader.Services;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader
{
    internal class DownloaderInjectModule
    {
        /// <summary>
        /// One shared module instance; the private constructor keeps other code from creating more.
        /// </summary>
        internal static DownloaderInjectModule Instance { get; } = new DownloaderInjectModule();

        private DownloaderInjectModule()
        {
        }

        internal void Register(DownloadConfig config)
        {
            Injector.Instance.RegisterInstance<IDeviceInfoCollector, DeviceInfoCollector>(new DeviceInfoCollector());
            Injector.Instance.RegisterType<StatisticsService>(ResolveType.SINGLETON);
            Injector.Instance.RegisterInstance<IClock>(new UnityClock());
            // The timeout policy is constructed here from the config passed to this call.
            Injector.Instance.RegisterInstance<IPlatformTimeout>(new DefaultTimeout(config));
        }
    }
}
