/*
 * A Unity component that drives all downloads once per frame. For each thread index, it peeks that
 * thread's current task and calls its Update with callbacks for progress, advancing and error. The
 * first error stops the service, reports a failed DownloadResult and destroys the component. When
 * the service reports that every task is done, it records speed and elapsed time, reports success
 * and destroys itself. Service must be assigned before Update does any work.
 */
using Fenrivia.SmartDownloader.Services;
using UnityEngine;

namespace Fenrivia.SmartDownloader.Download
{
    internal class DownloadScheduler : MonoBehaviour, System.IDisposable
    {
        //----------------------------------------------------------------------
        //  private fields
        //----------------------------------------------------------------------
        private DownloadService _service;
        private System.Action<DownloadResult> _callback;
        private bool _isStopped;
        internal DownloadService Service
        {
            set => _service = value;
        }
        internal System.Action<DownloadResult> Callback
        {
            set => _callback = value;
        }

        private void Update()
        {
            // Until Service is assigned, the component does nothing each frame.
            if (_service == null) return;

            for (var threadIndex = 0; threadIndex < _service.ThreadCount; ++threadIndex)
            {
                var task = _service.PeekCurrentDownload(threadIndex);
                // Finished tasks and idle threads are skipped, so a task waiting to unzip still
                // gets Update calls and does nothing there.
                if (task == null || task.IsComplete) continue;

                task.Update(
                    bytes => { OnProgressDownloadBytes(threadIndex, bytes); },
                    () => { OnNextDownload(threadIndex); },
                    OnErrorDownload
                );
                // An error has stopped every thread and ended this scheduler.
                if (_isStopped) return;
            }

            // This is checked every frame after the loop, so success is reported on the frame when
            // the service first says all tasks are complete.
            if (_service.IsAllComplete())
            {
                ProgressService.Instance.Complete();
                StatisticsService.Instance.SetDownloadSpeed(ProgressService.Instance.TotalDownloadSpeed);
                StatisticsService.Instance.SetElapsedTime(ProgressService.Instance.ElapsedTimeFromStart);
                _callback?.Invoke(new DownloadResult
                {
                    IsCompleted = true,
                    Message = "Success to download",
                    Code = ResultCode.Ok
                });

                Dispose();
            }
        }

        /// <summary>
        /// Unity calls this when the app is paused or resumed. The flag is forwarded to every
        /// active task's request.
        /// </summary>
        private void OnApplicationPause(bool isPaused)
        {
            for (var i = 0; i < _service.ThreadCount; ++i)
            {
                var task = _service.PeekCurrentDownload(i);
                if (task == null || task.IsComplete) continue;

                task.OnPaused(isPaused);
            }
        }

        private void OnProgressDownloadBytes(int threadIndex, long bytes)
        {
            // Zero or negative byte counts are ignored, so the stored size does not drop back
            // while a request has not yet reported progress.
            if (bytes > 0)
                ProgressService.Instance.GetFileDownInfo(threadIndex).CurrentDownloadSize = bytes;
        }

        private void OnNextDownload(int threadIndex)
        {
            _service.MoveNextDownload(threadIndex);
        }

        private void OnErrorDownload(ResultCode resultCode, string error)
        {
            // The flag is set first so the loop in Update returns right after the failing task,
            // without touching other threads.
            _isStopped = true;
            _service.StopDownload();
            _callback?.Invoke(new DownloadResult
            {
                IsCompleted = false,
                Message = Constants.ErrorMessage.DownloadError(error),
                Code = resultCode
            });

            Dispose();
        }

        public void Dispose()
        {
            // Unity's Destroy runs at the end of the frame, and once the object is gone, Update
            // and OnApplicationPause stop being called.
            Destroy(gameObject);
        }
    }
}
