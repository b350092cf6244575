// Stand-in for UnityEngine's Application (Unity engine, not rebuilt): paths on this machine, and OpenURL/Quit
// are logged instead of leaving the app.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Set once Quit() was called (stand-in only; the player stops then).</summary>
        public static bool QuitRequested;

        public static int targetFrameRate = -1;

        /// <summary>GAMES_DATA_DIR if set, else a folder under the temp folder; created when asked for.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAMES_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Path.GetTempPath(), "games-player-data");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.IPhonePlayer; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isMobilePlatform
        {
            get { return true; }
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            QuitRequested = true;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }
}
