/*
 * Holds the current user ID as shared state, empty until SetUserId replaces it.
 */
namespace Fenrivia.SmartDownloader
{
    internal static class UserId
    {
        internal static string Current { get; private set; } = "";

        internal static void SetUserId(string userId)
        {
            Current = userId;
        }
    }
}
