/*
 * Turns a string into its MD5 hash as lowercase hex, 32 characters for the 16-byte digest.
 */
using System.Security.Cryptography;
using System.Text;

namespace Fenrivia.SmartDownloader.Util
{
    internal class HashUtil
    {
        public static string CalculateMd5(string input)
        {
            // Null and empty input both give an empty string, not the hash of empty input.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            var md5 = new MD5CryptoServiceProvider();
            var bytes = md5.ComputeHash(Encoding.Default.GetBytes(input));
            var result = new StringBuilder();
            foreach (var b in bytes)
            {
                result.Append(b.ToString("x2"));
            }

            return result.ToString();
        }
    }
}
