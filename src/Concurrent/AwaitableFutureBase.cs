/*
 * Subclasses set IsComplete and Exception; enumeration keeps waiting only until IsComplete becomes
 * true.
 */
using System;

namespace Fenrivia.SmartDownloader.Concurrent
{
    internal abstract class AwaitableFutureBase : Awaitable
    {
        public bool IsComplete { get; protected set; }
        public Exception Exception { get; protected set; }

        public override bool KeepWaiting
        {
            get { return !IsComplete; }
        }
    }
}
