/*
 * Completable wait handles: a producer calls SetComplete or SetException, either of which makes
 * the inherited enumerator stop, and a waiter then tells success from failure by checking
 * Exception.
 */
namespace Fenrivia.SmartDownloader.Concurrent
{
    internal abstract class AwaitablePromiseBase : AwaitableBase
    {
        public void SetException(System.Exception exception)
        {
            this.IsComplete = true;
            this.Exception = exception;
        }
    }

    internal class AwaitablePromise : AwaitablePromiseBase
    {
        public void SetComplete()
        {
            this.IsComplete = true;
        }
    }

    internal class AwaitablePromise<T> : AwaitablePromiseBase
    {
        public void SetComplete(T result)
        {
            // Result is stored before IsComplete flips, so a waiter that sees completion reads the
            // value and not the default.
            this.Result = result;
            this.IsComplete = true;
        }

        public T Result { get; private set; }
    }
}
