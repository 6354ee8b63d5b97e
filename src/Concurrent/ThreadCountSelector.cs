/*
 * Picks how many download workers to run. An explicit count of one or more is used as given;
 * otherwise the processor count is doubled on desktop platforms and used as is elsewhere, then
 * passed to MathUtil.Normalize with bounds 2 and 16.
 */
using System;
using UnityEngine;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Concurrent
{
    /// <summary>
    /// 스레드의 수를 선정하는 클래스.
    /// </summary>
    internal class ThreadCountSelector
    {
        private const int MIN_THREAD_COUNT = 2;
        private const int MAX_THREAD_COUNT = 16;
        
        private ThreadCountSelector()
        {
        }

        public static ThreadCountSelector Instance { get; } = new ThreadCountSelector();
        
        public int GetPlatformThreadCount(int fixedThreadCount = -1)
        {
            int threadCount;
            
            if (fixedThreadCount >= 1)
            {
                // A fixed count bypasses the normalization, so values above MAX_THREAD_COUNT are
                // returned unchanged.
                return fixedThreadCount;
            }

            var processorCount = Environment.ProcessorCount;

            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    // Example: 8 processors on Windows give 16 before normalization.
                    threadCount = processorCount * 2; // I/O 가 주 이므로 설정해도 좋다.
                    break;
                
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    threadCount = processorCount;
                    break;
                
                default:
                    threadCount = processorCount;
                    break;
            }

            return MathUtil.Normalize(threadCount, MIN_THREAD_COUNT, MAX_THREAD_COUNT);
        }
    }
}
