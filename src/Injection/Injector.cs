/*
 * Single shared container that maps a requested type to a registered instance or a registered
 * implementation type. Registrations go into one Registries object. Resolve hands a
 * TypeCacheHolder a callback into InstanceFactory that builds a new object. Clear drops every
 * registration.
 */
namespace Fenrivia.SmartDownloader.Injection
{
    internal class Injector
    {
        public static Injector Instance { get; } = new Injector();
        private readonly Registries registries;
        private readonly InstanceFactory instanceFactory;

        private Injector()
        {
            registries = new Registries();
            instanceFactory = new InstanceFactory(registries);
        }

        public void RegisterInstance<T>(T instance)
        {
            RegisterInstance<T, T>(instance);
        }

        public void RegisterInstance<TBase, TDerived>(TDerived instance) where TDerived : TBase
        {
            // Entries are keyed by the base type, so registering again for the same base type
            // replaces the earlier entry.
            registries.Instances[typeof(TBase)] = instance;
        }

        public void RegisterType<T>(ResolveType resolveType)
        {
            RegisterType<T, T>(resolveType);
        }

        public void RegisterType<TBase, TDerived>(ResolveType resolveType) where TDerived : TBase
        {
            registries.Types[typeof(TBase)] = new TypeCacheHolder(typeof(TDerived), resolveType);
        }

        public T Resolve<T>()
        {
            // Type registrations are checked before instances, so a type registration wins when a
            // base type has both. For example, after RegisterType<IDeviceInfoCollector,
            // DeviceInfoCollector>, Resolve<IDeviceInfoCollector>() returns a DeviceInfoCollector.
            if (registries.Types.Contains<T>())
            {
                TypeCacheHolder typeCacheInfoHolder = registries.Types[typeof(T)];

                return (T)typeCacheInfoHolder.Resolve(() => instanceFactory.CreateInstance(typeCacheInfoHolder));
            }
            else if (registries.Instances.Contains<T>())
            {
                return (T)registries.Instances[typeof(T)];
            }
            else
            {
                throw new InjectionException("NOT register this " + typeof(T).Name + " type");
            }
        }

        public void Clear()
        {
            registries.Clear();
        }
    }
}
