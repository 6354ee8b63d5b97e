/*
 * Clamps an integer into a range, e.g. Normalize(15, 1, 10) gives 10 and Normalize(-3, 1, 10)
 * gives 1.
 */
namespace Fenrivia.SmartDownloader.Util
{
    internal static class MathUtil
    {

        public static int Normalize(int value, int min, int max)
        {
            // With a reversed range the value passes through unchanged.
            if (min > max)
            {
                return value;
            }

            if (value <= min)
            {
                return min;
            }

            if (value >= max)
            {
                return max;
            }

            return value;
        }
    }
}
