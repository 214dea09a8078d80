// Stand-in for UnityEngine.Application (Unity engine, not rebuilt): paths, platform, frame-rate settings, OpenURL (recorded) and Quit (ends Host.Run).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Hindi = 42, Unknown = 43,
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        internal static string persistentPath;
        internal static readonly List<string> openedUrls = new List<string>();

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        /// <summary>
        /// A fixed string in this stub; Unity reports the version set in the project's player
        /// settings.
        /// </summary>
        public static string version => "1.0.0";

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string persistentDataPath
        {
            get
            {
                string path = persistentPath ?? Environment.GetEnvironmentVariable("OUTPOST_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "Data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                if (c.Name == "zh-TW" || c.Name == "zh-HK" || c.Name.StartsWith("zh-Hant")) return SystemLanguage.ChineseTraditional;
                if (c.TwoLetterISOLanguageName == "zh") return SystemLanguage.ChineseSimplified;
                if (c.TwoLetterISOLanguageName == "iv") return SystemLanguage.English;
                // Unlike Unity, which asks the operating system, this stub matches the first word
                // of the culture's English name against the enum names, so "Norwegian Bokmål"
                // gives Norwegian and a name with no matching first word gives Unknown.
                foreach (SystemLanguage l in Enum.GetValues<SystemLanguage>())
                    if (l.ToString() == c.EnglishName.Split(' ')[0]) return l;
                return SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url)
        {
            lock (openedUrls) openedUrls.Add(url);
            Debug.Log("[Application.OpenURL] " + url);
        }

        public static void Quit() => Engine.Loop.quitRequested = true;
    }
}
