/*
 * Appends timestamped, level-tagged lines to _amtlog.txt, a relative path resolved against the
 * process's current directory, so where the file lands depends on where the program is started.
 * Each call opens, appends and closes the file, and the shorthand methods only fix the level.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Timers;

namespace welreTix.amtnew
{
    public static class Logger
    {
        private static readonly string logFilePath = "_amtlog.txt";
        public static void Log(string message, LogLevel level = LogLevel.Info)
        {
            var logEntry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            File.AppendAllText(logFilePath, logEntry + Environment.NewLine);
        }

        public static void LogError(string message) => Log(message, LogLevel.Error);
        public static void LogWarning(string message) => Log(message, LogLevel.Warning);
        public static void LogInfo(string message) => Log(message, LogLevel.Info);
        public static void LogDebug(string message) => Log(message, LogLevel.Debug);
    }
}
