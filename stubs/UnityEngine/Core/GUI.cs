// Stand-in for UnityEngine.GUI (Unity 4 immediate-mode GUI), headless: OnGUI is not called and nothing is drawn.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }
    }
}
