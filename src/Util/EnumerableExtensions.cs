/*
 * LINQ helpers for summing unsigned values into ulong and for running an action over non-null
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrivia.SmartDownloader.Util
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Accumulates in ulong, so totals beyond uint range are kept; e.g. 3,000,000,000 +
        /// 3,000,000,000 = 6,000,000,000.
        /// </summary>
        public static ulong Sum(this IEnumerable<uint> thisEnumerable)
        {
            return thisEnumerable.Aggregate<uint, ulong>(0,
                (current, v) => current + v);
        }

        public static ulong Sum(this IEnumerable<ulong> thisEnumerable)
        {
            return thisEnumerable.Aggregate<ulong, ulong>(0,
                (current, v) => current + v);
        }

        /// <summary>
        /// A null sequence does nothing; null items are skipped, and with a null action the items
        /// are still enumerated but nothing runs.
        /// </summary>
        public static void ForEachIfNotNull<T>(this IEnumerable<T> thisEnumerable, Action<T> action)
        {
            if (thisEnumerable == null)
            {
                return;
            }
         
            foreach (var item in thisEnumerable)
            {
                if (item is null || action is null)
                {
                    continue;
                }
                
                action.Invoke(item);
            }
        }
    }
}
