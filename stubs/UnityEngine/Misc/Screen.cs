// Stand-in for UnityEngine's Screen and SystemInfo (Unity engine, not rebuilt): a phone-sized screen
// (1080 x 1920 unless the player sets another) and a fixed device description.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "StandIn"; }
        }

        public static string deviceUniqueIdentifier
        {
            get { return "standin-device-0001"; }
        }

        public static string processorType
        {
            get { return RuntimeInformation.ProcessArchitecture.ToString(); }
        }
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        LandscapeLeft = 3
    }

    public enum KeyCode
    {
        Escape = 27,
        Space = 32
    }
}
