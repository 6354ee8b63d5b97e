/*
 * Marker attribute with no data that can be applied only to constructors.
 */
using System;

namespace Fenrivia.SmartDownloader.Injection
{
    [AttributeUsage(AttributeTargets.Constructor)]
    internal class AutoWiredAttribute : Attribute
    {
    }
}
