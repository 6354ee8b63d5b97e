/*
 * Exception that carries only a message; Injector.Resolve throws it for a type that was never
 * registered.
 */
using System;

namespace Fenrivia.SmartDownloader.Injection
{
    internal class InjectionException : Exception
    {
        public InjectionException(string message) : base(message)
        {
        }
    }
}
