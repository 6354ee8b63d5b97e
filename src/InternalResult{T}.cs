/*
 * Wraps an outcome as a result code with an optional message and a typed value, and counts both
 * SUCCESS and SUCCESS_NO_DIFFERENCE as success. The object cannot change once built, and each
 * constructor sets only the parts it takes, so Message stays null and Result stays default(T) when
 * not given.
 */
namespace Fenrivia.SmartDownloader {
    internal class InternalResult<T>
    {

        public string Message { get; }
        public bool IsSuccess
        {
            get { return ResultCode == ResultCode.SUCCESS || ResultCode == ResultCode.SUCCESS_NO_DIFFERENCE; }
        }

        public T Result { get; }

        public ResultCode ResultCode { get; } = ResultCode.UNKNOWN;

        public InternalResult(ResultCode code, string message, T result)
        {
            this.ResultCode = code;
            Message = message;
            Result = result;
        }


        public InternalResult(ResultCode code, string message)
        {
            this.ResultCode = code;
            Message = message;
        }

        public InternalResult(ResultCode code)
        {
            this.ResultCode = code;
        }

        public InternalResult(ResultCode code, T result)
        {
            this.ResultCode = code;
            Result = result;
        }

        public override string ToString()
        {
            // Message and Result are left out of this text, so two results with the same code
            // print alike.
            return $"{nameof(ResultCode)}: {ResultCode}, " +
                   $"{nameof(IsSuccess)}: {IsSuccess}";
        }
    }
}
