/*
 * Reuse pool: Get returns a queued item or a new T when the queue is empty, and Return puts an
 * item back without checks, so returning one item twice hands it out twice.
 */
using System.Collections.Generic;

namespace Fenrivia.SmartDownloader.Util
{
    internal class DataPool<T> where T : new()
    {
        private Queue<T> items = new Queue<T>();

        public T Get()
        {
            if (items.Count == 0)
            {
                items.Enqueue(new T());
            }
            
            return items.Dequeue();
        }

        public void Return(T item)
        {
            items.Enqueue(item);
        }
    }
}
