/*
 * Formats log lines with a UTC timestamp, level and class name, writes them to the debug output,
 * and keeps the latest 500 in one queue shared by every Logger, which RecentLines copies out.
 */
using System;
using System.Diagnostics;

namespace CalraRen.Chat.Logging
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Error
    }

    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
        void Error(Exception exception);
    }

    /// <summary>
    /// Writes "level/class: text" lines to the debug output.
    /// </summary>
    public class Logger : ILogger
    {
        private const int KeptLines = 500;
        private static readonly System.Collections.Generic.Queue<string> recent = new System.Collections.Generic.Queue<string>();
        private readonly string className;

        public Logger(Type type) : this(type, null)
        {
        }

        public Logger(Type type, string tag)
        {
            // With type ChatApp and tag "push" the name is "ChatApp(push)"; without a tag it is
            // just "ChatApp".
            className = tag == null ? type.Name : type.Name + "(" + tag + ")";
        }

        public void Debug(string message) => Write(LogLevel.Debug, message);
        public void Info(string message) => Write(LogLevel.Info, message);
        public void Warning(string message) => Write(LogLevel.Warning, message);
        public void Error(string message) => Write(LogLevel.Error, message);
        /// <summary>
        /// ToString carries the exception's type, message and stack trace.
        /// </summary>
        public void Error(Exception exception) => Write(LogLevel.Error, exception.ToString());

        /// <summary>
        /// The last lines written, oldest first: the debug log that support may be sent.
        /// </summary>
        public static string[] RecentLines
        {
            get
            {
                // Same lock as Write, so the copy never catches the queue mid-update.
                lock (recent)
                {
                    return recent.ToArray();
                }
            }
        }

        private void Write(LogLevel level, string message)
        {
            var line = $"{DateTime.UtcNow:O} {level}/{className}: {message}";
            System.Diagnostics.Debug.WriteLine(line);
            // Loggers on any thread share this one queue, hence the lock.
            lock (recent)
            {
                recent.Enqueue(line);
                // Enqueue first, then trim: the 501st line pushes out the oldest, so the queue
                // never holds more than 500.
                if (recent.Count > KeptLines)
                {
                    recent.Dequeue();
                }
            }
        }
    }
}
