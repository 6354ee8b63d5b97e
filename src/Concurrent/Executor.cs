/*
 * Starts an action on the .NET thread pool and returns the promise that the action receives as its
 * state argument, so the action is what completes it.
 */
using System.Threading;

namespace Fenrivia.SmartDownloader.Concurrent
{
    internal static class Executor
    {
        public static AwaitablePromise ExecuteAsync(System.Action<object> action)
        {
            var future = new AwaitablePromise();
            
            ThreadPool.QueueUserWorkItem(new WaitCallback(action), future);

            return future;
        }

        public static AwaitablePromise<T> ExecuteAsync<T>(AwaitablePromise<T> promise, System.Action<object> action)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(action), promise);

            return promise;
        }
    }
}
