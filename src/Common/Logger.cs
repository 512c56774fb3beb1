using System;

namespace Ninja_Bot.Common
{
    /// <summary>
    /// Writes each message to the console with its LogLevel.
    /// </summary>
    public static class Logger
    {
        public static void ActionCommand(string message) => Log(LogLevel.ActionCommand, message);
        public static void Debug(string message) => Log(LogLevel.Debug, message);
        public static void Info(string message) => Log(LogLevel.Info, message);

        private static void Log(LogLevel level, string message) => Console.WriteLine($"[{level}] {message}");
    }
}
