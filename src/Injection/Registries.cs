/*
 * Holds the container's two lookups keyed by Type: ready-made instances, and TypeCacheHolder
 * recipes for building them. Constructor parameters are resolved from instances first, falling
 * back to a holder and a factory supplied by the caller. Both registries throw InjectionException
 * on a missing key, and Clear empties both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fenrivia.SmartDownloader.Injection {
    internal class Registries {

        internal interface IRegistry<TValue> {
            bool Contains<TKey>();
            bool Contains(Type type);
            TValue this[Type type] { get; set; }
        }

        /// <summary>
        /// Setting a type that is already present replaces its holder silently; reading a missing
        /// type throws.
        /// </summary>
        private class TypeRegistry : IRegistry<TypeCacheHolder>, IDisposable {

            private readonly Dictionary<Type, TypeCacheHolder> typeDictionary = new Dictionary<Type, TypeCacheHolder>();

            public bool Contains<TKey>() {
                return this.Contains(typeof(TKey));
            }

            public bool Contains(Type type) {
                return this.typeDictionary.ContainsKey(type);
            }

            public TypeCacheHolder this[Type type] {
                set { this.typeDictionary[type] = value; }
                get
                {
                    if (!this.Contains(type)) throw new InjectionException("Fail to found this "+type.FullName+" type in the type cache");
                    return this.typeDictionary[type];
                }
            }
            
            public void Dispose() {
                this.typeDictionary.Clear();
            }
        }

        /// <summary>
        /// Same contract as TypeRegistry but for prebuilt objects, which are returned as stored,
        /// with no factory call.
        /// </summary>
        private class InstanceRegistry : IRegistry<object>, IDisposable {

            private readonly Dictionary<Type, object> _instanceDictionary = new Dictionary<Type, object>();

            public bool Contains<TKey>() {
                return this.Contains(typeof(TKey));
            }

            public bool Contains(Type type) {
                return this._instanceDictionary.ContainsKey(type);
            }

            public object this[Type type] {
                get
                {
                    return this.GetInstance(type);
                }
                set { this._instanceDictionary[type] = value; }
            }

            private object GetInstance(Type type) {
                if (!this.Contains(type)) throw new InjectionException("Fail to found this "+type.FullName+" type in the instance cache");
                return this._instanceDictionary[type];
            }

            public void Dispose() {
                this._instanceDictionary.Clear();
            }
        }

        private readonly TypeRegistry typeRegistry;
        private readonly InstanceRegistry instanceRegistry;
        public IRegistry<TypeCacheHolder> Types { get { return this.typeRegistry; } }
        public IRegistry<object> Instances { get { return this.instanceRegistry; } }

        public Registries() {
            this.typeRegistry = new TypeRegistry();
            this.instanceRegistry = new InstanceRegistry();
        }

        public bool ValidateParameters(ParameterInfo[] parameterInfos) {
            // True only when every parameter type is registered in one of the two places. An empty
            // parameter list gives true, because All over no items is true.
            return parameterInfos.Select(p => p.ParameterType).All(paramType => {
                return instanceRegistry.Contains(paramType) || typeRegistry.Contains(paramType);
            });
        }

        public object[] GetParameterInstances(ParameterInfo[] parameterInfos, Func<TypeCacheHolder, object> factory) {
            // Instances win over types: a type registered in both places is always served the
            // stored object. Otherwise the holder decides whether the factory runs; for example, a
            // SINGLETON holder calls it once and reuses the result for later parameters.
            return parameterInfos.Select(p => p.ParameterType).Select(pt =>
            {
                if (instanceRegistry.Contains(pt)) {
                    return instanceRegistry[pt];
                }
                TypeCacheHolder holder = typeRegistry[pt];
                // holder is captured separately for each parameter, so the lambda builds the right
                // type even though it runs inside Resolve.
                return holder.Resolve(() => factory(holder));
            }).ToArray();
        }

        /// <summary>
        /// Dispose here only clears the dictionaries, so the Registries object stays usable and can
        /// be filled again.
        /// </summary>
        public void Clear() {
            this.typeRegistry.Dispose();
            this.instanceRegistry.Dispose();
        }
    }
}
