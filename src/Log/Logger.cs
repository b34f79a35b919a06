namespace Lib.Log
{
    /// <summary>
    /// Appends timestamped lines to a file named after the log type, in a Logs folder beside the
    /// running program.
    /// </summary>
    public static class Logger
    {
        private static readonly string _folder = Path.Combine(AppContext.BaseDirectory, "Logs");
        private static readonly object _lock = new object();

        public static void Info(string logType, string message)
        {
            Write(logType, "INFO", message);
        }

        public static void Error(string logType, string message, Exception exception = null)
        {
            Write(logType, "ERROR", exception == null ? message : $"{message} {exception}");
        }

        private static void Write(string logType, string level, string message)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(_folder);
                File.AppendAllText(Path.Combine(_folder, logType), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
