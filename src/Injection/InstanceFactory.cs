/*
 * Builds objects for the injection container by reflection. CreateInstance picks a constructor and
 * resolves its parameters through Registries, which call back into CreateInstance for types not
 * yet built. It then invokes the constructor and passes the result through the holder, so
 * singleton holders keep the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fenrivia.SmartDownloader.Injection {

    internal class InstanceFactory {
        /// <summary>
        /// Non-public constructors are included, so a private or internal constructor can be
        /// chosen.
        /// </summary>
        private const BindingFlags BINDING_FLAG = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private readonly Registries registries;

        public InstanceFactory(Registries registries) {
            this.registries = registries;
        }

        public object CreateInstance(TypeCacheHolder holder) {
            // CacheAndGet stores the object only for SINGLETON holders; ALWAYS_NEW holders return
            // it unchanged.
            return holder.CacheAndGet(this._CreateInstance(holder));
        }

        private object _CreateInstance(TypeCacheHolder holder) {
            Type type = holder.Type;

            List<ConstructorInfo> constructors = ExtractAutoWiredConstructors(type);
            // Only constructors that carry exactly one AutoWired attribute count. Two such
            // constructors are rejected rather than guessed between, and when there are none the
            // factory falls back to a parameterless constructor.
            if (constructors.Count > 1) {
                // oops can't resolve
                throw new InjectionException("A constructor with AutowiredAttribute MUST be one");
            } else if (constructors.Count <= 0) {
                return CreateObjectUsingDefaultConstructor(type);
            } else {
                ConstructorInfo selectedConstructor = constructors[0];

                ParameterInfo[] parameterInfos = selectedConstructor.GetParameters();
                
                // The check runs before any dependency is built, so an unknown parameter type
                // fails without creating partial objects.
                if (!registries.ValidateParameters(parameterInfos)) {
                    throw new InjectionException("Fail to load dependencies");
                }
                // Passing CreateInstance lets each dependency that is not yet built be constructed
                // the same way, recursively.
                object[] parameters = registries.GetParameterInstances(parameterInfos, this.CreateInstance);
                
                return selectedConstructor.Invoke(parameters);
            }
        }


        private static List<ConstructorInfo> ExtractAutoWiredConstructors(Type type) {
            return type.GetConstructors(BINDING_FLAG).Where(FilterHasOneAutoWiredAttribute).ToList();
        }

        private static bool FilterHasOneAutoWiredAttribute(ConstructorInfo c) {
            return c.GetCustomAttributes(typeof(AutoWiredAttribute), true).Length == 1;
        }

        private static object CreateObjectUsingDefaultConstructor(Type type) {
            ConstructorInfo constructorInfo = type.GetConstructor(BINDING_FLAG, null, Type.EmptyTypes, null);
            if (constructorInfo == null) {
                throw new InjectionException("Not found default constructor");
            }
            return constructorInfo.Invoke(null);
        }
    }
}
