/*
 * Level-filtered logger that forwards formatted messages to the OnLog event; nothing is output
 * unless something subscribes.
 */
using System;

namespace Fenrivia.SmartDownloader
{
    public static class SmartDlLogger
    {
        /// <summary>
        /// Order matters: a message is passed on only when its level is at or above CurrentLevel.
        /// </summary>
        public enum LogLevel
        {
            Trace,
            Developer,
            Debug,
            Info,
            Warn,
            Error,
        }

        /// <summary>
        /// Write-only from outside; defaults to Error, so only Error messages reach OnLog until it
        /// is lowered.
        /// </summary>
        public static LogLevel CurrentLevel { private get; set; } = LogLevel.Error;

        public static event Action<LogLevel, string> OnLog;

        /// <summary>
        /// Takes a Func so the message string is built only when Trace is enabled; Debug and higher
        /// take ready strings that are filtered later in Log.
        /// </summary>
        public static void Trace(Func<string> log)
        {
            if (CurrentLevel > LogLevel.Trace)
            {
                return;
            }

            Log(LogLevel.Trace, log());
        }

        public static void Developer(Func<string> log)
        {
            if (CurrentLevel > LogLevel.Developer)
            {
                return;
            }

            Log(LogLevel.Developer, log());
        }

        public static void Debug(string log)
        {
            Log(LogLevel.Debug, log);
        }

        public static void Info(string log)
        {
            Log(LogLevel.Info, log);
        }

        public static void Warn(string log)
        {
            Log(LogLevel.Warn, log);
        }

        public static void Error(string log)
        {
            Log(LogLevel.Error, log);
        }

        public static void Error(string log, System.Exception exception)
        {
            // Reads exception.Message and StackTrace, so the exception argument must not be null.
            Log(LogLevel.Error, log + " :: " + exception.Message + " :: " + exception.StackTrace);
        }

        private static void Log(LogLevel level, string log)
        {
            if (CurrentLevel <= level)
            {
                OnLog?.Invoke(level, $"[SmartDLInternalLog[{level}]] {log}");
            }
        }
    }
}
