using System;
using System.Diagnostics;
using System.Text;
using Cirrious.CrossCore.Platform;

namespace Chat.Core
{
    /// <summary>
    /// The app's trace: each line goes to the debug output and to the log that ReadLog gives for
    /// log uploads and crash reports; past 256 KB the log keeps its newer half.
    /// </summary>
    public class BaseDebugTrace : IMvxTrace
    {
        const int MaxLogLength = 256 * 1024;
        static readonly StringBuilder Log = new StringBuilder();

        public static string ReadLog()
        {
            lock (Log)
                return Log.ToString();
        }

        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
            Trace(level, tag, message());
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {tag}: {message}";
            Debug.WriteLine(line);
            lock (Log)
            {
                Log.AppendLine(line);
                if (Log.Length > MaxLogLength)
                    Log.Remove(0, Log.Length - MaxLogLength / 2);
            }
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            string text;
            try
            {
                text = args == null || args.Length == 0 ? message : string.Format(message, args);
            }
            catch (FormatException)
            {
                text = message + " | " + string.Join(" | ", args);
            }
            Trace(level, tag, text);
        }
    }
}
