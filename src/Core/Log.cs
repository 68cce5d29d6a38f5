/*
 * Static wrapper around one BepInEx ManualLogSource. Every call does nothing until Init supplies a
 * logger, and Debug messages are dropped unless the debug flag is on.
 */
using BepInEx.Logging;

namespace RepoManagerMod.Core
{
    /// <summary>统一日志工具封装，方便后续替换实现</summary>
    internal static class Log
    {
        private static ManualLogSource _logger;
        private static bool _debug;

        public static void Init(ManualLogSource logger, bool debug = false)
        {
            _logger = logger;
            _debug = debug;
        }

        public static void SetDebug(bool debug) => _debug = debug;

        public static void Info(string message) => _logger?.LogInfo(message);
        public static void Debug(string message) { if (_debug) _logger?.LogDebug(message); }
        public static void Warn(string message) => _logger?.LogWarning(message);
        public static void Error(string message) => _logger?.LogError(message);
        /// <summary>
        /// Appends only the exception's type name and message; the stack trace is not logged.
        /// </summary>
        public static void Error(string message, System.Exception ex) =>
            _logger?.LogError(message + " :: " + ex.GetType().Name + ": " + ex.Message);
    }
}
