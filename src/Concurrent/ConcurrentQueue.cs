/*
 * Wraps a Queue<T> so that every count, enqueue and dequeue takes a lock on the inner queue, which
 * lets worker threads and the main thread share it. An empty queue is reported through a false
 * return rather than an exception.
 */
using System;
using System.Collections.Generic;

namespace Fenrivia.SmartDownloader.Concurrent
{
    /// <summary>
    /// Lock 기반의 queue.
    /// </summary>
    internal class ConcurrentQueue<T> where T : class
    {
        private Queue<T> queue;

        public int Count
        {
            get { lock (queue) { return queue.Count; } }
        }

        public ConcurrentQueue()
        {
            queue = new Queue<T>();
        }

        public ConcurrentQueue(int capacity)
        {
            queue = new Queue<T>(capacity);
        }

        public void Enqueue(T element)
        {
            lock (queue)
            {
                queue.Enqueue(element);
            }
        }

        public bool TryDequeue(out T output)
        {
            lock (queue)
            {
                try
                {
                    output = queue.Dequeue();
                    // A null element is still removed but reported as false, so a caller that
                    // stops on false ends its drain at that element.
                    if (output == null)
                    {
                        return false;
                    }
                }
                catch (InvalidOperationException)
                {
                    output = default(T);
                    return false;
                }
            }

            return true;
        }
    }
}
