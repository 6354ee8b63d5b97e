using System.Collections.Generic;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Concurrent
{
    /// <summary>
    /// 항상 fix 된 스레드수만큼 돌아는 쓰레드 풀.
    /// </summary>
    internal class FixedThreadPool<T> where T : class
    {
        /// <summary>
        /// Wrappers are taken from a DataPool and returned to it, so no new object is made per
        /// task.
        /// </summary>
        internal class WrappedTask
        {
            /// <summary>
            /// Task 를 할당한 Thread 의 index.
            /// </summary>
            public int ThreadIndex { get; private set; }

            /// <summary>
            /// 할당된 Task.
            /// </summary>
            public T Task { get; private set; }

            /// <summary>
            /// Task 의 처리 결과를 표현하는 Future.
            /// </summary>
            public AwaitableBase Future { get; private set; }

            public void Set(int threadIndex, T task, AwaitableBase future)
            {
                ThreadIndex = threadIndex;
                Task = task;
                Future = future;
            }
        }

        private WrappedTask[] tasks;

        private DataPool<WrappedTask> taskPool;
        private List<WrappedTask> currentCompleteTasks;

        /// <summary>
        /// One slot per thread; every slot starts empty (null).
        /// </summary>
        public FixedThreadPool(int threadCount)
        {
            tasks = new WrappedTask[threadCount];
            taskPool = new DataPool<WrappedTask>();
            currentCompleteTasks = new List<WrappedTask>();
        }

        /// <summary>
        /// 비어있는 스레드의 Index.
        /// -1 일 경우 모든 스레드가 task 를 할당받은 상태.
        /// </summary>
        public int EmptyThreadIndex
        {
            // Returns the lowest empty slot. Slots are only freed in GetCompleteTasks.
            get
            {
                for (int i = 0; i < tasks.Length; ++i)
                {
                    if (tasks[i] == null)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// 스레드에 Task 을 할당한다.
        /// </summary>
        /// <param name="threadIndex"></param>
        /// <param name="task"></param>
        /// <param name="future"></param>
        public void Allocate(int threadIndex, T task, AwaitableBase future)
        {
            var wrappedTask = taskPool.Get();
            wrappedTask.Set(threadIndex, task, future);
            // The caller must pass an index from EmptyThreadIndex; an occupied slot would be
            // overwritten.
            tasks[threadIndex] = wrappedTask;
        }

        /// <summary>
        /// 현재 프레임에서 처리된 Task 목록을 반환한다.
        /// ※ GC 를 피하기 위해 List 를 캐쉬한다. 마지막으로 조회된 결과 만으로 유효.
        /// </summary>
        /// <returns></returns>
        public List<WrappedTask> GetCompleteTasks()
        {
            currentCompleteTasks.Clear();

            for (int i = 0; i < tasks.Length; ++i)
            {
                if (tasks[i] == null)
                {
                    continue;
                }

                // Each call advances the future one step. False means it has finished, whether it
                // succeeded or failed.
                if (tasks[i].Future.MoveNext() == false)
                {
                    currentCompleteTasks.Add(tasks[i]);
                    // The wrapper goes back to the pool while it is still in the returned list.
                    // Its fields stay valid only until the next Allocate reuses it, so results
                    // must be read before that.
                    taskPool.Return(tasks[i]);
                    tasks[i] = null;
                }
            }

            return currentCompleteTasks;
        }
    }
}
