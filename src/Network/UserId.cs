/*
 * Holds the process-wide user id stamped onto every processed log; empty until SetUserId is
 * called.
 */
namespace Fenrivia.SmartDownloader.Network
{
    internal static class UserId
    {
        public static string Current { get; private set; } = "";

        public static void SetUserId(string userId)
        {
            Current = userId;
        }
    }
}
