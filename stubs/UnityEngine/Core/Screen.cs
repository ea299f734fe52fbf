// Stand-in for UnityEngine.Screen (Unity 4 API), headless: a 1280x720 landscape screen whose size the host sets with SetResolution.
namespace UnityEngine
{
    public static class Screen
    {
        static ScreenOrientation m_orientation = ScreenOrientation.LandscapeLeft;

        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        public static bool fullScreen { get; set; } = true;

        public static Resolution[] resolutions
        {
            get { return new[] { new Resolution { width = width, height = height, refreshRate = 60 } }; }
        }

        public static ScreenOrientation orientation
        {
            get { return m_orientation; }
            set
            {
                m_orientation = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                if ((portrait && width > height) || (landscape && height > width))
                {
                    int w = width;
                    width = height;
                    height = w;
                }
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size applies at once. Unity applies a resolution change only after the
            // current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }
}
