using System.Collections.Generic;

namespace Fenrivia.SmartDownloader
{
    /// <summary>
    /// Result carrier passed between internal steps; ResultCode starts as UNKNOWN, which IsSuccess
    /// treats as failure.
    /// </summary>
    internal class InternalResult
    {
        //----------------------------------------------------------------------
        //  private/internal fields
        //----------------------------------------------------------------------
        internal ResultCode ResultCode { get; set; } = ResultCode.UNKNOWN;
        internal string Message { get; set; } = null;
        internal Dictionary<string, object> ExtraData { get; set; } = null;
        /// <summary>
        /// Both SUCCESS and SUCCESS_NO_DIFFERENCE count as success, so callers checking IsSuccess cannot tell whether
        /// anything changed.
        /// </summary>
        internal bool IsSuccess => ResultCode == ResultCode.SUCCESS || ResultCode == ResultCode.SUCCESS_NO_DIFFERENCE;

        public InternalResult() { }

        public InternalResult(ResultCode code, string message)
        {
            ResultCode = code;
            Message = message;
        }

        public InternalResult(ResultCode code)
        {
            ResultCode = code;
        }

        /// <summary>
        /// Message is left out of this text, and ExtraData prints as its type name rather than its
        /// entries.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(ResultCode)}: {ResultCode}, " +
                   $"{nameof(ExtraData)}: {ExtraData}, " +
                   $"{nameof(IsSuccess)}: {IsSuccess}";
        }
    }
}
