// Stand-in for Unity's Application, Time and Debug, with the enums they use. Settings (environment):
// UNITY_PERSISTENT_DATA_PATH (default "data" in the working folder), UNITY_PLATFORM (default Android),
// UNITY_APP_VERSION (default the assembly version), UNITY_SYSTEM_LANGUAGE (default English),
// UNITY_INTERNET_REACHABILITY (default ReachableViaLocalAreaNetwork), UNITY_DEVELOPMENT_BUILD (1: a development
// build, Debug.isDebugBuild; default a release build). Debug.Log* print to the console
// and raise Application.logMessageReceived; Quit only sets a flag that the player loop (Runner) reads.
using System;
using System.Diagnostics;
using System.IO;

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

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        WebGLPlayer
    }

    public enum SystemLanguage
    {
        Arabic,
        ChineseSimplified,
        ChineseTraditional,
        Dutch,
        English,
        French,
        German,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Portuguese,
        Russian,
        Spanish,
        Thai,
        Turkish,
        Unknown
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static bool quitRequested;

        public static string persistentDataPath
        {
            get
            {
                var path = Path.GetFullPath(Setting("UNITY_PERSISTENT_DATA_PATH", "data"));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static RuntimePlatform platform
        {
            get { return Setting("UNITY_PLATFORM", RuntimePlatform.Android); }
        }

        public static string version
        {
            get { return Setting("UNITY_APP_VERSION", typeof(Application).Assembly.GetName().Version.ToString(3)); }
        }

        /// <summary>
        /// The name here comes from the assembly holding this stub, unlike Unity, which returns the
        /// product name set in the Player Settings.
        /// </summary>
        public static string productName
        {
            get { return typeof(Application).Assembly.GetName().Name; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return Setting("UNITY_SYSTEM_LANGUAGE", SystemLanguage.English); }
        }

        public static NetworkReachability internetReachability
        {
            get { return Setting("UNITY_INTERNET_REACHABILITY", NetworkReachability.ReachableViaLocalAreaNetwork); }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only logs the address, unlike Unity, which hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            quitRequested = true;
        }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        private static T Setting<T>(string name, T fallback) where T : struct
        {
            return Enum.TryParse(Setting(name, fallback.ToString()), true, out T value) ? value : fallback;
        }
    }

    public static class Time
    {
        internal static double now;

        public static float time
        {
            get { return (float)now; }
        }

        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return Application.Setting("UNITY_DEVELOPMENT_BUILD", "0") == "1"; }
        }

        public static void Log(object message)
        {
            Write(message, LogType.Log, string.Empty);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning, string.Empty);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error, new StackTrace(1, true).ToString());
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? string.Empty);
        }

        private static void Write(object message, LogType type, string stackTrace)
        {
            var text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (type == LogType.Exception ? "\n" + stackTrace : string.Empty));
            Application.Raise(text, stackTrace, type);
        }
    }
}
