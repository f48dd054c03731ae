// Small working replacement for the maker's logging library (AbLog): errors go to a log file.
using System;

namespace AbLog {
    public static class Log {
        /// <summary>
        /// The logger that the program hands around (AbApiCall takes it too).
        /// </summary>
        public static readonly Logger Instance = new Logger();

        public static void Error(string message, Exception e) {
            Instance.Error(message, e);
        }
    }
}
