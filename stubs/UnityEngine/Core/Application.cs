// Stand-in for UnityEngine (engine core): Application, the data path, quitting, URLs, language and platform values. Not the real engine.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23,
        Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30,
        SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
        Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Hungarian = 18,
        Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string version { get; set; } = "1.0.0";
        public static bool isEditor => false;
        /// <summary>
        /// Fixed to LinuxPlayer, with isEditor always false, whatever the host; Unity reports the
        /// platform that is actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        static bool s_Focused = true;
        public static bool isFocused
        {
            get { return s_Focused; }
            set { s_Focused = value; }
        }

        // The start and tests read these.
        public static bool HasQuit { get; private set; }
        public static string LastOpenedURL { get; private set; }

        public static string persistentDataPath
        {
            get
            {
                // Unity derives this path from the company and product names; here it comes from
                // an environment variable or a folder under the user's home, and the folder is
                // created on every read.
                string dir = Environment.GetEnvironmentVariable("SELVINIA_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".selvinia");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit() => Quit(0);

        /// <summary>
        /// The exit code is ignored and the process keeps running, whereas Unity's player exits.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (HasQuit) return;
            HasQuit = true;
            // The loaded scene's objects quit before the objects kept across scenes.
            foreach (MonoBehaviour mb in ObjectSystem.s_Behaviours.ToArray().OrderBy(b => b.m_GameObject.m_DontDestroyOnLoad))
            {
                if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) continue;
                var m = PlayerLoopMethods.Get(mb.GetType(), "OnApplicationQuit");
                if (m != null) PlayerLoopMethods.Invoke(mb, m);
            }
        }

        internal static bool HasLogListeners => logMessageReceived != null;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived == null) return;
            foreach (LogCallback h in logMessageReceived.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
            }
        }

        internal static void ResetState()
        {
            HasQuit = false;
            LastOpenedURL = null;
            s_Focused = true;
            targetFrameRate = -1;
        }
    }
}
