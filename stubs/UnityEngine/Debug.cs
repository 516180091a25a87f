// Stand-in for the Unity engine: Debug (one line each on standard output, also passed to
// Application.logMessageReceived) and the Profiler.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log, ""); }

        public static void LogWarning(object message) { Write(message, LogType.Warning, "[Warning] "); }

        public static void LogError(object message) { Write(message, LogType.Error, "[Error] "); }

        // Nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static void Write(object message, LogType type, string prefix)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(prefix + text);
            // Plain Log messages get an empty stack trace here. Unity passes a stack trace for
            // them too by default.
            string stackTrace = type == LogType.Log ? "" : new System.Diagnostics.StackTrace(2, false).ToString();
            Application.Raise(text, stackTrace, type);
        }
    }
}

namespace UnityEngine.Profiling
{
    // Nothing is measured.
    public static class Profiler
    {
        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }
}
