// Stand-in for UnityEngine.Debug (Unity 4 API), headless: writes to the console's error stream and to Application's log callback.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object sync = new object();
        static bool inCallback;

        public static void Log(object message)
        {
            Write(message, LogType.Log, null);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning, null);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error, null);
        }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().FullName + ": " + exception.Message, LogType.Exception, exception.StackTrace);
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Debug.Break pauses the editor.
        /// </summary>
        public static void Break()
        {
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        static void Write(object message, LogType type, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (sync)
            {
                Console.Error.WriteLine("[{0}] {1}", type, text);
                Application.LogCallback callback = Application.logCallback;
                if (callback == null || inCallback)
                {
                    return;
                }
                inCallback = true;
                try
                {
                    callback(text, stackTrace ?? Environment.StackTrace, type);
                }
                finally
                {
                    inCallback = false;
                }
            }
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
