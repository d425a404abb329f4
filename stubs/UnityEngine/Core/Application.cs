// Stand-in for Unity's UnityEngine.Application: version and platform answers, the asset/persistent paths, Quit, the log event.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown, Hungarian = Hugarian
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string version { get; set; } = "1.0";
        public static string unityVersion { get { return "2021.3.0f1"; } }
        /// <summary>
        /// Always LinuxPlayer in this stub, whatever machine runs it; Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isPlaying { get { return true; } }

        public static string streamingAssetsPath { get { return Path.Combine(UnityPlayer.AssetsPath ?? "Assets", "StreamingAssets"); } }

        // The folder named by GAME_PERSISTENT_DATA, else <AssetsPath>/../.persistent; created on use.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.GetFullPath(Path.Combine(UnityPlayer.AssetsPath ?? "Assets", "..", ".persistent"));
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() { UnityPlayer.Quit(); }

        /// <summary>
        /// exitCode is ignored here; Unity returns it as the process exit code on desktop players.
        /// </summary>
        public static void Quit(int exitCode) { UnityPlayer.Quit(); }

        /// <summary>
        /// Only logs the address; Unity opens it with the system's default handler, such as a
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        internal static void RaiseLog(LogType type, string condition, string stackTrace, string consoleText)
        {
            Console.Out.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + consoleText);
            var handlers = logMessageReceived;
            if (handlers != null)
            {
                foreach (LogCallback h in handlers.GetInvocationList())
                {
                    try
                    {
                        h(condition, stackTrace, type);
                    }
                    catch (Exception e)
                    {
                        Console.Out.WriteLine("[Exception] in logMessageReceived: " + e);
                    }
                }
            }
        }
    }
}
