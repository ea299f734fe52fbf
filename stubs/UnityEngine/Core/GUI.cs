// Stand-in for UnityEngine.GUI (Unity 4 immediate-mode GUI), headless: EngineLoop calls OnGUI once a frame and nothing is drawn; the labels and buttons of the last pass are kept for the host, and a button that the host pressed returns true in the next pass.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static List<string> labels = new List<string>();
        static List<string> buttons = new List<string>();
        static List<string> nextLabels = new List<string>();
        static List<string> nextButtons = new List<string>();
        static string pressedButton;

        /// <summary>
        /// The texts that GUI.Label drew in the last OnGUI pass.
        /// </summary>
        public static IEnumerable<string> drawnLabels
        {
            get { return labels; }
        }

        /// <summary>
        /// The texts of the buttons that GUI.Button drew in the last OnGUI pass.
        /// </summary>
        public static IEnumerable<string> drawnButtons
        {
            get { return buttons; }
        }

        /// <summary>
        /// Presses the button with that text, as the host's touch does; false when the last pass drew none.
        /// </summary>
        public static bool Press(string text)
        {
            if (!buttons.Contains(text))
            {
                return false;
            }
            pressedButton = text;
            return true;
        }

        public static void Label(Rect position, string text)
        {
            nextLabels.Add(text);
        }

        public static bool Button(Rect position, string text)
        {
            nextButtons.Add(text);
            if (text != pressedButton)
            {
                return false;
            }
            pressedButton = null;
            return true;
        }

        internal static void EndPass()
        {
            labels = nextLabels;
            nextLabels = new List<string>();
            buttons = nextButtons;
            nextButtons = new List<string>();
            pressedButton = null;
        }

        internal static void Reset()
        {
            labels.Clear();
            buttons.Clear();
            nextLabels.Clear();
            nextButtons.Clear();
            pressedButton = null;
        }
    }
}
