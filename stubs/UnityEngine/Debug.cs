// Stands in for Unity's engine type UnityEngine.Debug (prints to standard output; errors are also kept in Engine.Errors).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(Text(message)); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }

        public static void LogError(object message)
        {
            string s = Text(message);
            Engine.Errors.Add(s);
            Console.WriteLine("Error: " + s);
        }

        public static void LogException(Exception exception)
        {
            string s = exception.ToString();
            Engine.Errors.Add(s);
            Console.WriteLine("Exception: " + s);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
