/*
 * Pairs a Type with its lifetime and, for SINGLETON, the one cached object. Both Resolve and
 * CacheAndGet write that cache.
 */
using System;

namespace Fenrivia.SmartDownloader.Injection {
    internal class TypeCacheHolder {

        public Type Type { get; }
        private readonly ResolveType resolveType;
        private object cachedValue;

        public TypeCacheHolder(Type type, ResolveType resolveType) {
            this.resolveType = resolveType;
            this.Type = type;
        }

        public object Resolve(Func<object> factory) {
            if (resolveType == ResolveType.SINGLETON) {
                // A cached null counts as empty, so a singleton is retried until a factory returns
                // a non-null object, and a null result throws.
                if (cachedValue != null) return cachedValue;
                
                object newObj = factory?.Invoke();
                if (newObj == null) throw new InjectionException("Fail to create a object in factory");
                return this.CacheAndGet(newObj);
            }
            // ALWAYS_NEW passes through whatever the factory returns, including null when no
            // factory is given, and never caches.
            return factory?.Invoke();
        }

        public object CacheAndGet(object newObj) {
            if (resolveType == ResolveType.SINGLETON) cachedValue = newObj;
            return newObj;
        }
    }
}
