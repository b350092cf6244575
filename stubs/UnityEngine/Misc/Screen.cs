// Stand-in for UnityEngine's Screen and SystemInfo (Unity engine, not rebuilt): a phone-sized screen
// (1080 x 1920 unless the player sets another) and a fixed device description.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static bool fullScreen { get; set; } = true;
        public static float dpi { get; private set; } = 440f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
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

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }
}
