/*
 * Completion contracts: futures expose completion state and an optional result, and promises are
 * the writable side that marks them complete, with or without a result.
 */
namespace Fenrivia.SmartDownloader.Concurrent
{
    internal interface IFuture
    {
        bool IsComplete { get; }
    }

    internal interface IFuture<TResult> : IFuture
    {
        TResult Result { get; }
    }

    internal interface IPromise : IFuture
    {
        void SetComplete();
    }

    internal interface IPromise<TResult> : IFuture<TResult>, IFuture
    {
        void SetComplete(TResult result);
    }
}
