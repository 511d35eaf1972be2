/*
 * Appends timestamped lines to one text file and can empty that file. Both operations take the
 * same per-instance lock. Any I/O exception is printed to the console rather than thrown, so
 * logging never stops the caller.
 */
using System;
using System.IO;

namespace mtp_test
{
    public class FileLogger
    {
        private readonly string _logFilePath;
        /// <summary>
        /// Guards only calls made on this instance; a second FileLogger for the same path would not
        /// share it.
        /// </summary>
        private readonly object _lock = new object();

        public FileLogger(string logFilePath)
        {
            _logFilePath = logFilePath;
        }

        public void Log(string message)
        {
            lock (_lock)
            {
                try
                {
                    string logMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}";
                    File.AppendAllText(_logFilePath, logMessage + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error writing to log file: {ex.Message}");
                }
            }
        }
        public void Clear()
        {
            lock (_lock)
            {
                try
                {
                    File.WriteAllText(_logFilePath, "");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error writing to log file: {ex.Message}");
                }
            }
        }
    }
}
