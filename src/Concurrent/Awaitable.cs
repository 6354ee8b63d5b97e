/*
 * Adapts a wait condition to IEnumerator: each MoveNext reports KeepWaiting, so iteration stops
 * once it turns false.
 */
using System.Collections;

namespace Fenrivia.SmartDownloader.Concurrent
{
    internal abstract class Awaitable : IEnumerator
    {
        public object Current
        {
            get { return null; }
        }

        public abstract bool KeepWaiting { get; }

        public bool MoveNext()
        {
            return KeepWaiting;
        }

        public void Reset()
        {
        }
    }
}
