using System;

namespace Fenrivia.SmartDownloader.Injection
{
    internal class Injector
    {
        public static Injector Instance { get; } = new Injector();
        private readonly Registeries registeries;
        private readonly InstanceFactory instanceFactory;

        private Injector()
        {
            registeries = new Registeries();
            instanceFactory = new InstanceFactory(registeries);
        }

        public void RegisterInstance<T>(T instance)
        {
            RegisterInstance<T, T>(instance);
        }

        /// <summary>
        /// Keyed by TBase, so Resolve must ask for TBase, not TDerived. Registering again for the
        /// same TBase replaces the earlier instance.
        /// </summary>
        public void RegisterInstance<TBase, TDerived>(TDerived instance) where TDerived : TBase
        {
            registeries.Instances[typeof(TBase)] = instance;
        }

        public void RegisterType<T>(ResolveType resolveType)
        {
            RegisterType<T, T>(resolveType);
        }

        public void RegisterType<TBase, TDerived>(ResolveType resolveType) where TDerived : TBase
        {
            registeries.Types[typeof(TBase)] = new TypeCacheHolder(typeof(TDerived), resolveType);
        }

        /// <summary>
        /// A type registration wins over an instance registration for the same type. The
        /// ResolveType stored in TypeCacheHolder decides whether the factory runs on each call. An
        /// unregistered type throws InjectionException.
        /// </summary>
        public T Resolve<T>()
        {
            if (registeries.Types.Contains<T>())
            {
                TypeCacheHolder typeCacheInfoHolder = registeries.Types[typeof(T)];

                return (T)typeCacheInfoHolder.Resolve(() => instanceFactory.CreateInstance(typeCacheInfoHolder));
            }
            else if (registeries.Instances.Contains<T>())
            {
                return (T)registeries.Instances[typeof(T)];
            }
            else
            {
                throw new InjectionException("NOT register this " + typeof(T).Name + " type");
            }
        }

        /// <summary>
        /// Removes both type and instance registrations. The singleton Instance itself remains.
        /// </summary>
        public void Clear()
        {
            registeries.Clear();
        }
    }
}
