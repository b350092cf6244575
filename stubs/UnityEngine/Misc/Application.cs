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
        IPhonePlayer = 8,
        Android = 11
    }
}
