using System;
using System.Collections.Generic;

namespace TaskTurnInIndicator.Logging
{
    internal static class TurnInLog
    {
        /// <summary>
        /// Keys include quest or trader ids, so each one warns once for the life of the process.
        /// </summary>
        private static readonly HashSet<string> SeenWarnings = new HashSet<string>(StringComparer.Ordinal);

        internal static void Warn(string message)
        {
            Plugin.Log?.LogWarning(message);
        }

        /// <summary>
        /// Logs a warning only the first time its key is seen, as the turn-in
        /// checks run often and a failure would otherwise flood the log.
        /// </summary>
        internal static void WarnOnce(string key, string message)
        {
            // Without a log or a key nothing is recorded. A later call with a working log can
            // still warn.
            if (Plugin.Log == null || key == null)
            {
                return;
            }

            // The lock guards only the set, and the log write happens outside it.
            lock (SeenWarnings)
            {
                if (!SeenWarnings.Add(key))
                {
                    return;
                }
            }

            Plugin.Log.LogWarning(message);
        }

        internal static void Error(string message, Exception ex)
        {
            // The exception's full text includes its stack trace.
            Plugin.Log?.LogError($"{message}: {ex}");
        }
    }
}
