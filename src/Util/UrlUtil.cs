/*
 * Joins URL segments with single slashes and stamps URLs with a time query.
 */
using System;

namespace Fenrivia.SmartDownloader.Util
{
    internal static class UrlUtil
    {
        /// <summary>
        /// 例) 「http://aaa/bbb/」 + 「/path1/」 + 「path2」 = 「http://aaa/bbb/path1/path2」
        /// </summary>
        public static string Combine(string url, params string[] paths)
        {
            var result = url;
            if (result.EndsWith("/"))
            {
                result = result.TrimEnd('/');
            }

            for (var i = 0; i < paths.Length; i++)
            {
                var path = paths[i];
                // Null or empty segments are skipped entirely rather than adding a bare slash.
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }

                if (!path.StartsWith("/"))
                {
                    path = '/' + path;
                }

                if (path.EndsWith("/"))
                {
                    path = path.TrimEnd('/');
                }

                result += path;
            }

            // Escaping runs on the joined string, so a space in any segment comes out as %20.
            return System.Uri.EscapeUriString(result);
        }

        /// <summary>
        /// Trims trailing slashes and appends "?timestamp=" with 14 digits: four for the year, then
        /// two each for month, day, hour, minute and second.
        /// </summary>
        public static string AppendTimeStampQueryString(string url, DateTime time)
        {
            return url.TrimEnd('/') + "?" +
                   $"timestamp={time.Year:0000}{time.Month:00}{time.Day:00}{time.Hour:00}{time.Minute:00}{time.Second:00}";

        }
    }
}
