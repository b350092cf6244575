// Stand-in for UnityEngine's Debug (Unity engine, not rebuilt): every log line goes to Console.Out and into
// Debug.Lines (errors prefixed "Error: ", warnings "Warning: "); drawing calls draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every line logged so far, as printed (stand-in only; tests read it).</summary>
        public static List<string> Lines = new List<string>();

        /// <summary>Raised with each line as it is logged (stand-in only).</summary>
        public static event Action<string> Logged;

        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Error: ", exception);
        }

        // The player has no editor to pause.
        public static void Break()
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true)
        {
        }

        private static void Write(string prefix, object message)
        {
            // Unity prints a null message as "Null".
            string line = prefix + (message == null ? "Null" : message.ToString());
            lock (Lines)
            {
                Lines.Add(line);
            }
            Console.Out.WriteLine(line);
            Logged?.Invoke(line);
        }
    }
}
