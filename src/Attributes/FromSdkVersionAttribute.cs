/*
 * Marks any code element with an SdkVersionEnum value, given to the constructor and read back
 * through Version.
 */
using System;
using Fenrivia.SmartDownloader.Constant;

namespace Fenrivia.SmartDownloader.Attributes
{
    [AttributeUsage(System.AttributeTargets.All)]
    internal class FromSdkVersionAttribute : Attribute
    {
        public SdkVersionEnum Version { get; }
        public FromSdkVersionAttribute(SdkVersionEnum version)
        {
            this.Version = version;
        }
    }
}
