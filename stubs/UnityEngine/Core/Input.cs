// Stand-in for UnityEngine.Input (Unity 4 API), headless: the host feeds keys and the pointer; a key press lasts one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return keysUp.Contains(key);
        }

        public static void SetKeyDown(KeyCode key)
        {
            keysDown.Add(key);
        }

        public static void SetKeyUp(KeyCode key)
        {
            keysUp.Add(key);
        }

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            keysUp.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only three key codes are defined here, unlike Unity's full KeyCode enum, but these three
        /// have Unity's values.
        /// </summary>
        None = 0,
        Return = 13,
        Escape = 27
    }
}
