using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;

namespace Chat.Core.Helpers
{
    public static class DebugEx
    {
        /// <summary>The id of the thread that created the application.</summary>
        public static int MainThreadId { get; set; }

        /// <summary>A failed assertion goes to the log with where it happened; the app goes on.</summary>
        public static void Assert(bool condition)
        {
            if (!condition)
                Mvx.TaggedTrace(MvxTraceLevel.Error, "[DebugEx]", "Assertion failed at {0}", new StackTrace(1, true));
        }
    }

    public static class StringHelper
    {
        /// <summary>The exception with its inner exceptions and stack traces.</summary>
        public static string Format(Exception ex)
        {
            return ex?.ToString() ?? string.Empty;
        }

        /// <summary>string.Format with the invariant culture.</summary>
        public static string FormatEx(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }

    public static class TaskEx
    {
        public static Task Run(Func<Task> function)
        {
            return Task.Run(function);
        }

        /// <summary>Lets a task run unawaited: a failure goes to the log instead of going unobserved.</summary>
        public static void NoWarning(this Task task)
        {
            task.ContinueWith(t => Mvx.TaggedTrace(MvxTraceLevel.Error, "[Task]", "Unawaited task failed: {0}", t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static double ToUnixTime(DateTime time)
        {
            return (time.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;
        }

        /// <summary>False for NaN, which a measure gives when it has no value yet.</summary>
        public static bool HasValue(this double value)
        {
            return !double.IsNaN(value);
        }
    }

    public static class ChatConstants
    {
        /// <summary>A picked picture is scaled down to at most this many pixels a side.</summary>
        public const int MaxBitmapHeightAndWidth = 1024;

        /// <summary>How many older messages one scroll to the top fetches.</summary>
        public const int NumberOfPreviousMessagesToFetch = 20;

        public static readonly TimeSpan VibrationDuration = TimeSpan.FromMilliseconds(300);
    }

    /// <summary>An exception the app caught and reports without ending.</summary>
    public class HandledException : Exception
    {
        public HandledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
