/*
 * Tracks a network timeout against an injected clock in two phases. The connect timeout runs until
 * the first bytes arrive, then the read timeout is measured since the latest activity. Start
 * begins the connect phase and OnConnect switches to the read phase. Invalidate restarts the
 * window unless it has already expired, and Pause and Resume stop and restart measuring. Each
 * phase change reloads its length from the platform timeout source.
 */
using Fenrivia.SmartDownloader.Util;
using System;

namespace Fenrivia.SmartDownloader.Network
{
    internal class NetworkTimeout : INetworkExpirable
    {
        private IClock clock;

        private float startTimeSeconds;
        private bool isStarting;
        private bool isPaused;
        
        private readonly IPlatformTimeout platformTimeout;
        private TimeSpan timeout;
        
        /// <summary>
        /// Throws when no clock was supplied, so any elapsed-time read needs a clock.
        /// </summary>
        private float CurrentTimeSeconds => (this.clock ?? throw new NullReferenceException("Fail to get current time")).CurrentTime;

        public TimeoutType TimeoutType { get; private set; } 

        public NetworkTimeout(IClock clock, IPlatformTimeout timeout)
        {
            this.clock = clock;
            this.platformTimeout = timeout;
            this.ChangeTimeoutToType(TimeoutType.CONNECT);
        }

        /// <summary>
        /// Expiry needs the timer started and not paused. For example, with a 10 s timeout started
        /// at 100 s, it expires once the clock passes 110 s.
        /// </summary>
        public bool IsExpired => isStarting && !isPaused && ElapsedTime > timeout.TotalSeconds;

        public float ElapsedTime => CurrentTimeSeconds - startTimeSeconds;
        
        public bool IsStarting => isStarting;

        public void OnConnect()
        {
            // The window is reset before switching, so the read timeout counts from the
            // connection, not from Start.
            this.Invalidate();
            this.ChangeTimeoutToType(TimeoutType.READ);
        }

        public void Start()
        {
            this.ChangeTimeoutToType(TimeoutType.CONNECT);
            this.StartInternal();
        }

        private void ChangeTimeoutToType(TimeoutType targetTimeoutType)
        {
            this.TimeoutType = targetTimeoutType;
            switch (targetTimeoutType)
            {
                case TimeoutType.CONNECT:
                    this.timeout = platformTimeout.ConnectTimeout;
                    break;
                case TimeoutType.READ:
                    this.timeout = platformTimeout.ReadTimeout;
                    break;
            }
        }

        public void Pause()
        {
            isStarting = false;
            isPaused = true;
        }

        public void Resume()
        {
            // The start time is reset, so neither time before the pause nor the pause itself
            // counts afterwards.
            this.StartInternal();
        }

        private void StartInternal()
        {
            this.startTimeSeconds = CurrentTimeSeconds;
            this.isPaused = false;
            this.isStarting = true;
        }

        public bool Invalidate()
        {
            // An expired timer is left untouched so the expiry stays reported.
            if (this.IsExpired)
            {
                return false;
            }

            this.startTimeSeconds = CurrentTimeSeconds;
            return true;
        }

        public override string ToString()       
        {
            return $"StartTimeSeconds: {startTimeSeconds}\n" +
                   $"IsStarting: {isStarting}\n" +
                   $"IsPaused: {isPaused}\n"    +
                   $"{nameof(CurrentTimeSeconds)}: {CurrentTimeSeconds}\n" +
                   $"{nameof(ElapsedTime)}: {ElapsedTime}";
        }
    }
}
