// Stand-in for UnityEngine.Screen, ScreenOrientation and SleepTimeout (Unity engine, not rebuilt): a 1920x1080 landscape display, state only.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        private static ScreenOrientation requestedOrientation = ScreenOrientation.LandscapeLeft;
        private static ScreenOrientation actualOrientation = ScreenOrientation.LandscapeLeft;

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// <summary>0: the stand-in cannot tell the display's density, as Unity answers when it does not know.</summary>
        public static float dpi => 0f;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        /// <summary>The orientation the display is in; with AutoRotation requested, one that the autorotateTo* flags allow.</summary>
        public static ScreenOrientation orientation
        {
            get
            {
                if (requestedOrientation != ScreenOrientation.AutoRotation) return requestedOrientation;
                // No device turning is simulated here, unlike Unity, which reports the orientation
                // the device has turned to. With AutoRotation requested, the orientation stays at
                // the last one set until its autorotateTo flag is cleared. It then moves to the
                // first allowed one in the order below, or stays put if none is allowed.
                if (!Allowed(actualOrientation))
                {
                    foreach (ScreenOrientation o in new[]
                             {
                                 ScreenOrientation.LandscapeLeft, ScreenOrientation.LandscapeRight, ScreenOrientation.Portrait,
                                 ScreenOrientation.PortraitUpsideDown
                             })
                    {
                        if (Allowed(o))
                        {
                            actualOrientation = o;
                            break;
                        }
                    }
                }
                return actualOrientation;
            }
            set
            {
                requestedOrientation = value;
                if (value != ScreenOrientation.AutoRotation) actualOrientation = value;
            }
        }

        /// <summary>
        /// The fullscreen argument is ignored in this stub, and only the stored width and height
        /// change; in Unity it also switches the window between fullscreen and windowed.
        /// </summary>
        public static void SetResolution(int newWidth, int newHeight, bool fullscreen)
        {
            if (newWidth <= 0 || newHeight <= 0) return;
            width = newWidth;
            height = newHeight;
        }

        private static bool Allowed(ScreenOrientation o)
        {
            switch (o)
            {
                case ScreenOrientation.Portrait: return autorotateToPortrait;
                case ScreenOrientation.PortraitUpsideDown: return autorotateToPortraitUpsideDown;
                case ScreenOrientation.LandscapeLeft: return autorotateToLandscapeLeft;
                case ScreenOrientation.LandscapeRight: return autorotateToLandscapeRight;
                default: return false;
            }
        }
    }
}
