// Stand-in for Unity's UnityEngine.Debug: messages to the console (stdout), raising Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }

        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            // context is ignored; Unity uses it to link the message to that object in the editor
            // Console.
            Application.RaiseLog(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message is Object o && !o ? "null" : message.ToString();
            Application.RaiseLog(type, text, Environment.StackTrace, text);
        }
    }
}
