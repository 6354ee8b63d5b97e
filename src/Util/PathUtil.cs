/*
 * Builds local file paths from a destination, project name, root path and file name, and
 * normalizes paths into the slash-separated form used for metafile entries. A root path of "/"
 * means the project directory itself; any other root path becomes a subdirectory below it.
 */
using System.IO;
using System.Linq;

namespace Fenrivia.SmartDownloader.Util
{
    internal static class PathUtil
    {
        /// <summary>
        /// 最終的なファイルパスを返します。
        /// </summary>
        public static string ToFilePath(string destPath, string projectName, string rootPath, string fileName)
        {
            var directory = rootPath.Equals("/")
                ? Combine(destPath, projectName)
                : Combine(destPath, projectName, rootPath);
            return Combine(directory, fileName);
        }

        /// <summary>
        /// ファイルの所属するディレクトリを返します
        /// </summary>
        public static string ToTargetDirectory(string destPath, string projectName, string rootPath)
        {
            return rootPath.Equals("/")
                ? Combine(destPath, projectName)
                : Combine(destPath, projectName, rootPath);
        }

        public static string FileNameWithExtension(string fileName, string extension)
        {
            // Removes every trailing dot of the name and leading dot of the extension so exactly
            // one dot joins them, e.g. ("a.", ".txt") gives "a.txt".
            if (fileName.EndsWith("."))
            {
                fileName = fileName.TrimEnd('.');
            }

            if (extension.StartsWith("."))
            {
                extension = extension.TrimStart('.');
            }


            return $"{fileName}.{extension}";
        }

        public static string Combine(string root, params string[] paths)
        {
            // Each segment gets the platform separator and loses separators at both ends, so
            // "/sub/dir/" cannot make Path.Combine treat it as rooted and drop the earlier parts;
            // on Windows ("C:\dl", "proj", "/sub/dir/") gives "C:\dl\proj\sub\dir". The root
            // itself is not changed.
            var segments = paths.Select(p => p.Replace('/', Path.DirectorySeparatorChar))
                .Select(p => p.Trim(Path.DirectorySeparatorChar));
            return segments.Aggregate(root, Path.Combine);
        }

        /// <summary>
        /// パスをmetaファイルのパスとして扱いやすいようにして返します
        /// </summary>
        public static string ToMetafilePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // E.g. "sub\dir\" becomes "/sub/dir"; leading spaces are kept.
            path = path.Replace("\\", "/");
            path = path.TrimEnd('/', ' ');
            // Input made only of slashes or spaces is empty after trimming and stays empty.
            if (path.Length > 0 && !path[0].Equals('/'))
            {
                path = path.Insert(0, "/");
            }

            return path;
        }
        
    }
}
