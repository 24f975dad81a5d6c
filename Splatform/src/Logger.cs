using System;
using UnityEngine;

namespace Splatform
{
    /// <summary>
    ///     Logging class.
    /// </summary>
    public class Logger
    {
        /// <summary>
        ///     Static instance.
        /// </summary>
        static Logger s_instance;

        /// <summary>
        ///     Called on logging.
        /// </summary>
        LogHandler m_logHandler;

        /// <summary>
        ///     Flag on if we'll include timestamps or not.
        /// </summary>
        public bool IncludeTimestamps { get; set; } = !Application.isEditor;

        /// <summary>
        ///     Log a message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void Log(string message)
        {
            // The logger is created lazily on first use. Logging works without setup and goes to
            // Unity's Debug log until a handler is installed.
            EnsureInitialized();

            // The timestamp is applied before routing, so custom handlers receive it too. It is on
            // by default outside the editor.
            AddTimestamp(ref message);

            if (s_instance.m_logHandler != null)
            {
                s_instance.m_logHandler?.Invoke(LogType.Log, message);
            }
            else
            {
                Debug.Log(message);
            }
        }

        /// <summary>
        ///     Log a warning.
        /// </summary>
        /// <param name="message">Message to warn.</param>
        public static void LogWarning(string message)
        {
            EnsureInitialized();

            AddTimestamp(ref message);
            if (s_instance.m_logHandler != null)
            {
                s_instance.m_logHandler?.Invoke(LogType.Warning, message);
            }
            else
            {
                Debug.LogWarning(message);
            }
        }

        /// <summary>
        ///     Log an error.
        /// </summary>
        /// <param name="message">Messege to log.</param>
        public static void LogError(string message)
        {
            EnsureInitialized();

            AddTimestamp(ref message);
            if (s_instance.m_logHandler != null)
            {
                s_instance.m_logHandler?.Invoke(LogType.Error, message);
            }
            else
            {
                Debug.LogError(message);
            }
        }

        /// <summary>
        ///     Might be the main thread or a callback thread.
        /// </summary>
        /// <param name="logHandler"></param>
        public static void SetLogHandler(LogHandler logHandler)
        {
            // Passing null restores Unity's Debug log.
            EnsureInitialized();

            s_instance.m_logHandler = logHandler;
        }

        private static void EnsureInitialized()
        {
            if (s_instance == null)
            {
                s_instance = new Logger();
            }
        }

        private static void AddTimestamp(ref string message)
        {
            if (s_instance.IncludeTimestamps)
            {
                // Local time with milliseconds after a colon, as in "2000-01-02 13:04:05:123:
                // message".
                message = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + ": " + message;
            }
        }
    }
}
