/*
 * Holds the settings for a download run and an optional filter of paths to download. Paths added
 * through AddSpecifyPath are normalized by PathUtil.ToMetafilePath and kept as keys whose value
 * records whether any file has matched them. IsDownloadFile checks a file against those keys and
 * marks the entry it hits, and IsSpecifyFileNotFound and SpecifyFileStatus report on the entries
 * afterwards. With no paths added, IsDownloadFile accepts every file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrivia.SmartDownloader
{
    public class DownloadConfig
    {
        /// <summary>
        /// One shared instance used by every overload that takes no config, so paths added to it
        /// stay in place for later calls.
        /// </summary>
        public static DownloadConfig Default { get; } = new DownloadConfig();

        public int FixedDownloadThreadCount { get; set; } = -1;

        public TimeSpan DownloadConnectTimeout { get; set; } = TimeSpan.FromSeconds(60);

        public TimeSpan DownloadReadTimeout { get; set; } = TimeSpan.FromSeconds(20);

        [Obsolete("Use DownloadConfig.UseStreamingAssets and DownloadConfig.PatchCompareFunction instead")]
        public PatchCheckOption CheckOption { get; set; }


        public bool UseStreamingAssets { get; set; } = false;

        public PatchCompareType PatchCompareFunction { get; set; }

        public int RetryDownloadCountPerFile { get; set; } = 3;

        public bool ClearUnusedResources { get; set; } = false;

        public override string ToString()
        {
            return $"FixedThreadCount:{FixedDownloadThreadCount}," +
                   $"ConnectTimeout:{DownloadConnectTimeout.TotalSeconds}," +
                   $"ReadTimeout:{DownloadReadTimeout.TotalSeconds}," +
                   $"RetryCount:{RetryDownloadCountPerFile}," +
                   $"CheckOption:{CheckOption}," +
                   $"UseStreamingAssets:{UseStreamingAssets}," +
                   $"PatchCompareFunction:{PatchCompareFunction}," +
                   $"ClearUnusedResources:{ClearUnusedResources}";
        }

        internal string ApiServerUrl { get; set; } = "https://api-smartdl.example";
        internal string LogNCrashStatAppkey { get; set; } = "YOUR_LOGNCRASH_STAT_APPKEY";
        internal string LogNCrashDebugAppkey { get; set; } = "YOUR_LOGNCRASH_DEBUG_APPKEY";
        internal string LogNCrashUrl { get; set; } = Constant.Constants.LOG_N_CRASH_URL;

        /// <summary>
        /// Key is a normalized path; the value starts false and becomes true once IsDownloadFile
        /// matches a file to that entry.
        /// </summary>
        private Dictionary<string, bool> specifyPaths = new Dictionary<string, bool>(); 

        public void AddSpecifyPath(string path)
        {
            // Normalized first so that "a\b/", "/a/b" and "a/b" all become the same key "/a/b";
            // input that normalizes to empty is dropped and duplicates are ignored.
            path = Util.PathUtil.ToMetafilePath(path);
            if (!string.IsNullOrEmpty(path) && !specifyPaths.ContainsKey(path))
            {
                specifyPaths.Add(path, false);
            }
        }

        public void RemoveSpecifyPath(string path)
        {
            // Uses the same normalization as AddSpecifyPath, so the key is found however the path
            // was written.
            path = Util.PathUtil.ToMetafilePath(path);
            specifyPaths.Remove(path);
        }

        public void ClearSpecifyPath()
        {
            specifyPaths.Clear();
        }

        internal bool IsAllDownload
        {
            get { return specifyPaths == null || specifyPaths.Count == 0; }
        }

        /// <summary>
        /// Matches case-insensitively when the path equals a specify path or lies below it: "/data"
        /// matches "/data/a.bin" but not "/database/a.bin", because the text after the prefix must
        /// start with '/'. Returns at the first matching entry and marks only that entry as found.
        /// </summary>
        internal bool IsDownloadFile(string rootpath, string filename)
        {
            if (IsAllDownload)
            {
                return true;
            }

            // A rootpath of "/" is the project's top, as in PathUtil, so "top.txt" gives "/top.txt".
            string path = (rootpath.Equals("/") ? "" : rootpath) + "/" + filename;
            foreach (KeyValuePair<string, bool> keyValuePair in specifyPaths)
            {
                string specifyPath = keyValuePair.Key;
                if (path.Equals(specifyPath, StringComparison.OrdinalIgnoreCase))
                {
                    // The method returns right after this write, so the enumeration is not
                    // continued over the changed dictionary.
                    specifyPaths[specifyPath] = true;
                    return true;
                }
                else if (path.StartsWith(specifyPath, StringComparison.OrdinalIgnoreCase))
                {
                    //下位ディレクトリであることの確認
                    string rest = path.Substring(specifyPath.Length);
                    if (rest[0].Equals('/'))
                    {
                        specifyPaths[specifyPath] = true;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any specify path has not yet matched a file in the IsDownloadFile calls made
        /// so far.
        /// </summary>
        internal bool IsSpecifyFileNotFound
        {
            get { return specifyPaths.ContainsValue(false); }
        }

        internal string SpecifyFileStatus
        {
            get
            {
                // Summary for logs: "All" with no filter, the single path for one entry, otherwise
                // the first and last keys in dictionary enumeration order.
                switch (specifyPaths.Count)
                {
                    case 0:
                        return "All";
                    case 1:
                        return string.Format("SpecifyCount:{0},SpecifySummary:'{1}'", specifyPaths.Count,
                            specifyPaths.First().Key);
                    default:
                        return string.Format("SpecifyCount:{0},SpecifySummary:'{1}'...'{2}'", specifyPaths.Count,
                            specifyPaths.First().Key, specifyPaths.Last().Key);
                }
            }
        }
    }
}
