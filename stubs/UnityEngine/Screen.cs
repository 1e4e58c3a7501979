// Stand-in for the Unity engine (host program): Screen — one fixed portrait screen (1080x1920, 326 dpi) — and its enums.
using System;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed partial class Screen
    {
        public const int Width = 1080, Height = 1920;
        public const float Dpi = 326f;

        static ScreenOrientation s_orientation = ScreenOrientation.Portrait;

        internal static void Reset()
        {
            s_orientation = ScreenOrientation.Portrait;
            sleepTimeout = SleepTimeout.SystemSetting;
            autorotateToPortrait = true;
            autorotateToPortraitUpsideDown = false;
            autorotateToLandscapeLeft = false;
            autorotateToLandscapeRight = false;
            fullScreen = true;
        }

        public static int width { get { return Width; } }
        public static int height { get { return Height; } }
        public static float dpi { get { return Dpi; } }

        // Kept as set (AutoRotation reads back as Portrait); the size never changes.
        public static ScreenOrientation orientation
        {
            get { return s_orientation == ScreenOrientation.AutoRotation ? ScreenOrientation.Portrait : s_orientation; }
            set { s_orientation = value; }
        }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution { get { return new Resolution { width = Width, height = Height, refreshRate = 60 }; } }
        public static Rect safeArea { get { return new Rect(0, 0, Width, Height); } }

        /// <summary>
        /// Width and height are ignored here, so width, height and currentResolution stay
        /// 1080x1920; Unity applies the requested resolution.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { fullScreen = fullscreen; }
    }
}
