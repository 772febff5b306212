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
        private readonly string className;

        public Logger(Type type) : this(type, null)
        {
        }

        public Logger(Type type, string tag)
        {
            className = tag == null ? type.Name : type.Name + "(" + tag + ")";
        }

        public void Debug(string message) => Write(LogLevel.Debug, message);
        public void Info(string message) => Write(LogLevel.Info, message);
        public void Warning(string message) => Write(LogLevel.Warning, message);
        public void Error(string message) => Write(LogLevel.Error, message);
        public void Error(Exception exception) => Write(LogLevel.Error, exception.ToString());

        private void Write(LogLevel level, string message)
        {
            System.Diagnostics.Debug.WriteLine($"{level}/{className}: {message}");
        }
    }
}
