/*
 * A plain holder for a log level, a class name and log text.
 */
namespace chat.SQLite
{
    class DraneNexLogger
    {
        public string LogLevel { get; set; }
        public string ClassName { get; set; }
        public string Log { get; set; }
    }
}
