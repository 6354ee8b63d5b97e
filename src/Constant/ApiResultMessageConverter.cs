/*
 * Maps ApiResultCode values to readable error text and builds result strings for download
 * outcomes. Message text is attached to each enum field through ResultMessageAttribute.
 * ApiResultMessageConverter reads those attributes by reflection into a cached dictionary on its
 * first call, and every later lookup uses that cache. ResultMessageBuilder works on its own and
 * only builds the parenthesized success and failure strings.
 */
using System;
using System.Collections.Generic;

namespace Fenrivia.SmartDownloader.Constant
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class ResultMessageAttribute : Attribute
    {
        internal string Message { get; }
        internal bool IsReturnServerMsg { get; }

        /// <summary>
        /// With no arguments the generic server-error text is used and IsReturnServerMsg stays
        /// false.
        /// </summary>
        internal ResultMessageAttribute()
            : base()
        {
            this.Message = "Fail to request to server, because of server internal error";
        }

        internal ResultMessageAttribute(string message)
            : base()
        {
            this.Message = message;
        }

        /// <summary>
        /// Message is null here, so ToMessage falls back to the server's message whether the flag
        /// is true or false.
        /// </summary>
        internal ResultMessageAttribute(bool isReturnServerMsg)
            : base()
        {
            this.IsReturnServerMsg = isReturnServerMsg;
            this.Message = null;
        }
    }

    internal static class ApiResultMessageConverter
    {
        /// <summary>
        /// Null until the first ToMessage call fills it; a null value for a key means the server
        /// message is used instead.
        /// </summary>
        private static Dictionary<int, string> _codes;

        internal static string ToMessage(int code, string serverMsg)
        {
            if(_codes == null)
            {
                _codes = new Dictionary<int, string>();
                var codes = Enum.GetValues(typeof(ApiResultCode));
                foreach (ApiResultCode c in codes)
                {
                    int key = (int)c;
                    var attrs = typeof(ApiResultCode).GetField(c.ToString()).GetCustomAttributes(typeof(ResultMessageAttribute), true);
                    // Only the first ResultMessageAttribute on a field is read; fields without one
                    // get no key and later report as unknown.
                    if (attrs.Length >= 1 && attrs[0] != null)
                    {
                        if (attrs[0] is ResultMessageAttribute attr)
                        {
                            if(attr.IsReturnServerMsg)
                            {
                                _codes.Add(key, null);
                            }
                            else
                            {
                                _codes.Add(key, attr.Message);
                            }
                        }
                    }
                }
            }
           
            if (!_codes.ContainsKey(code))
            {
                return $"Unknown error ({code})";
            }
            // For example, a code stored with null text and serverMsg "Timeout" gives "Timeout
            // (code)", while an unlisted 999 takes the branch above and gives "Unknown error
            // (999)".
            return $"{_codes[code] ?? serverMsg} ({code})";
        }
    }
	internal static class ResultMessageBuilder
	{
		private const string SuccessMessage = "Success to download";
		private const string SuccessNoDiffMessage = "Success to download(No diffrence)";
        internal static string Success()
        {
            return $"({ResultType.Success})({SuccessMessage})";
        }
		internal static string SuccessNoDiff()
		{
			return $"({ResultType.Success})({SuccessNoDiffMessage})";
		}
		
		internal static string Fail(ResultCategory category, string message)
        {
			return $"({ResultType.Fail})({category})({message})";
		}

		/// <summary>
		/// A null innerCause is replaced with a fixed placeholder, so the fourth group is not left
		/// blank when no cause is given.
		/// </summary>
		internal static string Fail(ResultCategory category, string message, string innerCause)
		{
			return $"({ResultType.Fail})({category})({message})({innerCause ?? "cause is undefined"})";
		}
	}
}
