/*
 * A download request for iOS that calls native functions linked into the player. SendRequest
 * passes the URL and target path to the native side and keeps the returned handle. Every query
 * goes through SafeValueGet, which returns null while the handle is zero, so the properties fall
 * back to -1, 0, false or null before sending or after Dispose. The timeout comes from the
 * injected IPlatformTimeout and goes to TimeoutRequestBase.
 */
using System;
using System.Runtime.InteropServices;
using Fenrivia.SmartDownloader.Injection;

namespace Fenrivia.SmartDownloader.Network
{
    //------------------------------------------------------------------------------
    // Interface for iOS Native
    //------------------------------------------------------------------------------

    internal class IosRequest : TimeoutRequestBase
    {
        /// <summary>
        /// "__Internal" makes Unity resolve these functions from code statically linked into the
        /// iOS player, not from a separate library.
        /// </summary>
        [DllImport("__Internal")]
        private static extern IntPtr SmartDl_IosRequest_InternalSend(string url, string path);

        [DllImport("__Internal")]
        private static extern bool SmartDl_IosRequest_InternalIsDone(IntPtr delegatePtr);

        [DllImport("__Internal")]
        private static extern bool SmartDl_IosRequest_InternalIsSuccess(IntPtr delegatePtr);

        [DllImport("__Internal")]
        private static extern int SmartDl_IosRequest_InternalStatusCode(IntPtr delegatePtr);

        [DllImport("__Internal")]
        private static extern IntPtr SmartDl_IosRequest_InternalError(IntPtr delegatePtr);

        [DllImport("__Internal")]
        private static extern long SmartDl_IosRequest_InternalCurrentDownloadedBytes(IntPtr delegatePtr);

        [DllImport("__Internal")]
        private static extern long SmartDl_IosRequest_InternalExpectedBytes(IntPtr delegatePtr);

        [DllImport("__Internal")]
        private static extern void SmartDl_IosRequest_InternalDisposeDelegate(IntPtr delegatePtr);

        //----------------------------------------------------------------------
        //  private fields
        //----------------------------------------------------------------------
        private IntPtr _delegate;
        private string _url;

        //----------------------------------------------------------------------
        //  internal properties
        //----------------------------------------------------------------------
        public override string Url
        {
            get => _url;
            // The URL is escaped when it is assigned, so the getter returns the escaped form.
            // Assigning an already escaped string escapes it again.
            set => _url = Uri.EscapeUriString(value);
        }

        public override void Dispose()
        {
            // Zeroing the handle after release makes repeat Dispose calls do nothing and sends
            // later queries to their defaults.
            if (_delegate != IntPtr.Zero)
            {
                SmartDl_IosRequest_InternalDisposeDelegate(_delegate);
                _delegate = IntPtr.Zero;
            }
        }

        public override int StatusCode => SafeValueGet(SmartDl_IosRequest_InternalStatusCode) ?? -1;

        public override string Path { get; }

        public override float Progress
        {
            get
            {
                var currentBytes = SafeValueGet(SmartDl_IosRequest_InternalCurrentDownloadedBytes);
                var expectedBytes = SafeValueGet(SmartDl_IosRequest_InternalExpectedBytes);
                // For example, 512 of 2048 bytes gives 0.25. An expected size of 0 returns 0
                // instead of dividing by zero.
                if (currentBytes == null || expectedBytes == null) return 0f;
                if (expectedBytes == 0) return 0f;

                return (float) currentBytes.Value / expectedBytes.Value;
            }
        }

        protected override bool _IsSuccess => SafeValueGet(SmartDl_IosRequest_InternalIsSuccess) ?? false;

        protected override bool _IsDone => SafeValueGet(SmartDl_IosRequest_InternalIsDone) ?? false;

        protected override string _Error
        {
            get
            {
                var errorPtr = SafeValueGet(SmartDl_IosRequest_InternalError);

                // The native pointer is read as an ANSI string. Marshal.PtrToStringAnsi gives null
                // for a zero pointer.
                return errorPtr == null ? null : Marshal.PtrToStringAnsi(errorPtr.Value);
            }
        }

        protected override ResultCode? ErrorCode { get; set; }

        //----------------------------------------------------------------------
        //  public methods
        //----------------------------------------------------------------------
        internal IosRequest(string path, int resendCount) : base(
            Injector.Instance.Resolve<IPlatformTimeout>().Timeout, resendCount)
        {
            // The timeout was resolved from the Injector in the base constructor call, so an
            // IPlatformTimeout must be registered before any IosRequest is created.
            Path = path;
        }

        //----------------------------------------------------------------------
        //  protected methods
        //----------------------------------------------------------------------
        protected override bool SendRequest()
        {
            _delegate = SmartDl_IosRequest_InternalSend(Url, Path);

            // A zero handle from the native side reports the send as failed.
            return _delegate != IntPtr.Zero;
        }

        //----------------------------------------------------------------------
        //  private methods
        //----------------------------------------------------------------------
        private T? SafeValueGet<T>(Func<IntPtr, T> getter) where T : struct
        {
            // Before sending or after disposal, a developer log is written and null is returned,
            // which lets callers use their own default.
            if (_delegate == IntPtr.Zero)
            {
                SmartDlLogger.Developer(() => "Not send this request");

                return null;
            }

            return getter?.Invoke(_delegate);
        }
    }
}
