/*
 * Holds a main and an optional sub CDN base URL and tracks which one is in use, so a failing
 * download can switch hosts. ToUrl returns the base for the current type, FailOver toggles it, and
 * Clone copies both URLs and the current type so each download can fail over on its own.
 */
using System;

namespace Fenrivia.SmartDownloader.Models.Network
{
    internal class CdnUrl : ICloneable
    {
        private readonly string         mainUrl;
        private readonly string         subUrl;
        public CdnUrlType     CurrentUrlType { get; private set; }
        public CdnUrlFailOverType FailOverType   { get; set; }
        public bool               IsValid        => !String.IsNullOrEmpty(mainUrl);
        
        public CdnUrl(string mainUrl, string subUrl, CdnUrlType currentUrlType = CdnUrlType.MAIN)
        {
            this.mainUrl = mainUrl;
            this.subUrl = subUrl;
            // Clones also get this default, because Clone does not pass the fail-over type on.
            this.FailOverType = CdnUrlFailOverType.TIKTOK;
            this.CurrentUrlType = currentUrlType;
        }

        public string ToUrl()
        {
            string targetUrl = mainUrl;
            // Any type other than SUB falls back to the main URL.
            switch (CurrentUrlType)
            {
                case CdnUrlType.SUB:
                    targetUrl = subUrl;
                    break;
            }
            return targetUrl;
        }

        public void FailOver()
        {
            // From MAIN it moves to SUB only if a sub URL exists, else it stays on MAIN. From SUB
            // it always returns to MAIN, so repeated calls alternate main, sub, main.
            if (CurrentUrlType == CdnUrlType.MAIN)
            {
                if (!String.IsNullOrEmpty(subUrl))
                {
                    CurrentUrlType = CdnUrlType.SUB;
                }
            }
            else
            {
                CurrentUrlType = CdnUrlType.MAIN;
            }
        }

        public override string ToString()
        {
            return $"mainUrl: {mainUrl ?? "(null)"}, subUrl: {subUrl ?? "(null)"}";
        }
        
        public object Clone()
        {
            return new CdnUrl(this.mainUrl, this.subUrl, this.CurrentUrlType);
        }
    }
}
