/*
 * Outcome passed to the public completion callbacks: a ResultCode, a completion flag and a
 * message.
 */
using System;

namespace Fenrivia.SmartDownloader
{
    public class DownloadResult
    {
        public ResultCode Code { get; set; }

        public bool IsCompleted { get; set; }

        public string Message { get; set; }

        [Obsolete("Use DownloadResult.Code instead")]
        public bool IsSuccessful
        {
            // Both SUCCESS and SUCCESS_NO_DIFFERENCE count as success, so this flag cannot say
            // whether anything was downloaded.
            get { return Code == ResultCode.SUCCESS || Code == ResultCode.SUCCESS_NO_DIFFERENCE; }
        }

        internal DownloadResult(ResultCode code, bool isCompleted, string message)
        {
            this.Code = code;
            this.IsCompleted = isCompleted;
            this.Message = message;
        }

        public override string ToString()
        {
            return $"{nameof(Code)}: {Code}({(int)Code}), " +
                   $"{nameof(IsCompleted)}: {IsCompleted}, " +
                   "Message: " + Message;
        }
    }
}
