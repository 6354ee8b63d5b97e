/*
 * Wait handles that act as enumerators: MoveNext returns KeepWaiting, so anything iterating one,
 * such as a coroutine, keeps stepping until IsComplete is set; NonAwaitable is complete from
 * construction.
 */
using System.Collections;

namespace Fenrivia.SmartDownloader.Concurrent
{
    internal abstract class AwaitableBase : IEnumerator
    {
        public bool IsComplete { get; protected set; }
        public System.Exception Exception { get; protected set; }

        public virtual bool KeepWaiting => !IsComplete;

        public object Current => null;

        public bool MoveNext()
        {
            return KeepWaiting;
        }

        public void Reset()
        {
        }
    }

    internal class NonAwaitable : AwaitableBase
    {
        public NonAwaitable()
        {
            IsComplete = true;
        }
    }
}
