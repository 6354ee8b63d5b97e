/*
 * Indexes the files under assets/ inside the archive at Application.dataPath so they can be found
 * and read in place. Initialize must run first: it walks the archive's entries once and keeps each
 * path sorted case-insensitively alongside its offset and size, and later lookups binary-search
 * that list. ReadFile opens the whole archive and hands back the entry's offset and size for the
 * caller to read from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fenrivia.SmartDownloader.ThirdParty.Compress.Zip;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Fenrivia.SmartDownloader.Platform
{
    internal class AndroidStreamingAssetsManager
    {
        public class FileReadInfo
        {
            public long size;
            public long offset;
        }

        private static AndroidStreamingAssetsManager instance;

        private const string ASSETS_PREFIX = "assets/";
        private const string ASSETS_BIN_PREFIX = "assets/bin/";
        private static readonly int ASSET_PREFIX_LENGTH = ASSETS_PREFIX.Length;

        private string root;
        private string[] paths;
        /// <summary>
        /// Parallel to paths: the entry at an index describes the file at the same index in paths.
        /// </summary>
        private FileReadInfo[] streamingAssets;

        public static AndroidStreamingAssetsManager Instance
        {
            get { return instance ?? (instance = new AndroidStreamingAssetsManager()); }
        }

        public void Initialize()
        {
            root = Application.dataPath;

            var paths = new List<string>();
            var parts = new List<FileReadInfo>();
            GetStreamingAssetsInfo(root, paths, parts);

            this.paths = paths.ToArray();
            streamingAssets = parts.ToArray();

            SmartDlLogger.Developer(() => { return string.Format("Initialize android streaming assets info : root= {0}, paths = {1}", root, this.paths.Length); });
        }

        public bool ExistsFile(string path)
        {
            return GetFileInfo(path) != null;
        }

        public FileStream ReadFile(string path, int bufferSize, out FileReadInfo info)
        {
            info = GetFileInfo(path);
            if (info == null)
            {
                throw new FileNotFoundException("File not found", path);
            }

            // The stream covers the archive, not the entry; readers must seek to info.offset and
            // read info.size bytes.
            return new FileStream(root, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize);
        }

        private FileReadInfo GetFileInfo(string path)
        {
            // Uses the same comparer as the sorted insert; a different one would break the binary
            // search. Before Initialize, paths is null and this call throws.
            var index = Array.BinarySearch(paths, path, StringComparer.OrdinalIgnoreCase);
            if (index < 0)
            {
                return null;
            }

            return streamingAssets[index];
        }

        private void GetStreamingAssetsInfo(string apkPath, List<string> paths, List<FileReadInfo> parts)
        {
            using (var apkStream = File.OpenRead(apkPath))
            using (var apkFile = ZipFile.Read(apkStream))
            {
                foreach (var entry in apkFile.ExtractEntries(method => method != ZipFile.COMPRESSION_METHOD_NO_COMPRESSION))
                {
                    var filename = entry.FileName;
                    if (filename.EndsWith("/"))
                    {
                        continue;
                    }

                    if (!filename.StartsWith(ASSETS_PREFIX))
                    {
                        continue;
                    }

                    if (filename.StartsWith(ASSETS_BIN_PREFIX))
                    {
                        continue;
                    }

                    // Keeps the leading slash: assets/data/a.bin becomes /data/a.bin, so lookups
                    // must use that form.
                    var relativeFilename = filename.Substring(ASSET_PREFIX_LENGTH - 1);

                    var streamingAsset = new FileReadInfo
                    {
                        offset = entry.StartPosition,
                        size = entry.Length
                    };

                    // Names that differ only in case count as duplicates and abort Initialize.
                    var index = paths.BinarySearch(relativeFilename, StringComparer.OrdinalIgnoreCase);
                    if (index >= 0)
                    {
                        throw new InvalidOperationException("Paths duplicate! " + filename);
                    }

                    // ~index is the insertion point from the failed search, and using it for both
                    // lists keeps them sorted and aligned.
                    paths.Insert(~index, relativeFilename);
                    parts.Insert(~index, streamingAsset);
                }
            }
        }
    }
}
