using System;

namespace Fenrivia.SmartDownloader.Util
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// Determines whether flag is set.
        /// </summary>
        /// <param name="variable">The flagged enum.</param>
        /// <param name="value">The flag you want to check.</param>
        public static bool HasFlag(this Enum variable, Enum value)
        {
            // Mixed enum types throw instead of comparing raw numbers.
            if (variable.GetType() != value.GetType())
            {
                throw new ArgumentException("The checked flag is not from the same type as the checked variable.");
            }

            ulong variableBits = Convert.ToUInt64(variable);
            ulong flagBits = Convert.ToUInt64(value);
            return (variableBits & flagBits) == flagBits;
        }
    }
}
