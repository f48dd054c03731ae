// Small working replacement for the maker's logging library (AbLog): errors go to a log file.
using System;
using System.IO;
using System.Reflection;

namespace AbLog {
    /// <summary>
    /// Appends one dated line for each error to error.log in the program's folder in the user's
    /// local application data. Logging never throws.
    /// </summary>
    public class Logger {
        private static readonly object fileLock = new object();

        public void Error(Exception e) {
            Error("", e);
        }

        public void Error(string message, Exception e) {
            try {
                string program = Assembly.GetEntryAssembly()?.GetName().Name ?? "AbLog";
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), program);
                Directory.CreateDirectory(folder);
                lock (fileLock) {
                    File.AppendAllText(Path.Combine(folder, "error.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + " " + e + Environment.NewLine);
                }
            } catch (Exception) {
            }
        }
    }
}
