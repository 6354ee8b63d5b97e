/*
 * Drives a fixed number of worker slots from a Unity coroutine. Tasks are queued with Enqueue, and
 * once StartCoroutine runs, each frame hands queued tasks to free slots through OnNext, polls
 * their futures, and reports finished ones through OnComplete and OnUpdate. The loop ends when the
 * caller's isComplete returns true, which triggers OnAllComplete. It also ends at the first future
 * holding an exception, which calls onError and stops. Subclasses supply the work by returning a
 * future from OnNext, and the coroutine itself runs on the Dispatcher's game object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fenrivia.SmartDownloader.Services;
using Fenrivia.SmartDownloader.Tasks;

namespace Fenrivia.SmartDownloader.Concurrent
{
    /// <summary>
    /// 동시성 작업을 하는 클래스의 기본 기능.
    /// </summary>
    internal abstract class ConcurrentSchedulerBase<T> : IDisposable where T : TaskBase
    {
        private int threadCount;
        private Coroutine coroutine;

        private FixedThreadPool<T> threadPool;
        private readonly ConcurrentQueue<T> tasks;

        private List<T> completedTasks;

        protected ConcurrentSchedulerBase(int totalWillDownloadCount)
        {
            tasks = new ConcurrentQueue<T>(totalWillDownloadCount);
            // Subscribed at construction and removed only in StopCoroutine, which runs on error,
            // Cancel or Dispose.
            Dispatcher.Instance.OnApplicationPaused += OnApplicationPause;
        }

        public void StartCoroutine(int threadCount, Func<bool> isComplete, Action<T, Exception> onError)
        {
            if (threadCount <= 0)
            {
                throw new ArgumentException($"Invalid {nameof(threadCount)} parameter : {threadCount}");
            }

            this.threadCount = threadCount;

            threadPool = new FixedThreadPool<T>(threadCount);
            completedTasks = new List<T>();
            coroutine = Dispatcher.Instance.StartCoroutine(Run(isComplete, onError));
        }

        private void StopCoroutine()
        {
            Dispatcher.Instance.OnApplicationPaused -= OnApplicationPause;
            if (coroutine != null)
            {
                Dispatcher.Instance.StopCoroutine(coroutine);
            }
        }

        private IEnumerator Run(Func<bool> isComplete, Action<T, Exception> onError)
        {
            while (!isComplete()) // 현재 진행중인 스케줄이 다 안되었으면
            {
                // The list is reused across frames, so what OnUpdate receives is only valid until
                // the next iteration.
                completedTasks.Clear();

                /////////////////////////////////////////////////////////////////////////////////
                // task 를 할당

                for (int i = 0; i < threadCount; ++i)
                {
                    // Each pass takes the lowest free slot; if the queue is empty that slot stays
                    // free and later passes try it again, so at most threadCount tasks start per
                    // frame. Example: 4 slots with 2 busy and one queued task give one allocation.
                    var index = threadPool.EmptyThreadIndex;
                    if (index == -1)
                    {
                        break;
                    }

                    T task;
                    if (tasks.TryDequeue(out task))
                    {
                        var future = this.OnNext(index, task);
                        threadPool.Allocate(index, task, future);
                    }
                }

                /////////////////////////////////////////////////////////////////////////////////
                // 스레드가 하던 작업을 끝냈는지 가져오기

                var wrappedTasks = threadPool.GetCompleteTasks();
                for (int i = 0; i < wrappedTasks.Count; ++i)
                {
                    var wrapped = wrappedTasks[i];
                    // The first failed future in a batch aborts the run; later entries in that
                    // batch never reach OnComplete, and OnAllComplete is not called.
                    if (wrapped.Future.Exception != null)
                    {
                        if (onError != null)
                        {
                            onError(wrapped.Task, wrapped.Future.Exception);
                        }
                        StopCoroutine();
                        yield break;
                    }

                    wrapped.Task.Complete();
                    this.OnComplete(wrapped.ThreadIndex, wrapped.Task);
                    completedTasks.Add(wrapped.Task);
                }

                /////////////////////////////////////////////////////////////////////////////////
                // 갱신

                this.OnUpdate(completedTasks);
                ProgressService.Instance.CalculateDownloadBytes();

                // Yielding once per frame keeps the polling on the main thread without blocking
                // it.
                yield return new WaitForEndOfFrame();
            }

            this.OnAllComplete();
        }

        public void Enqueue(T task)
        {
            tasks.Enqueue(task);
        }

        public void Cancel()
        {
            StopCoroutine();
            OnCancel();
        }

        public abstract AwaitableBase OnNext(int threadIndex, T task);

        public abstract void OnComplete(int threadIndex, T task);

        public abstract void OnAllComplete();

        public virtual void OnUpdate(IList<T> currentTasks)
        {
        }

        public virtual void OnApplicationPause(bool pauseState)
        {
        }

        public virtual void OnCancel()
        {
        }

        public void Dispose()
        {
            StopCoroutine();
        }
    }
}
