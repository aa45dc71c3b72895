// Stands in for Unity's engine type UnityEngine.Input (keys and mouse set by the host through Engine).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_ReleaseAtEnd = new HashSet<KeyCode>();
        internal static readonly bool[] s_Mouse = new bool[3];
        internal static readonly bool[] s_MouseDown = new bool[3];
        internal static readonly bool[] s_MouseUp = new bool[3];
        internal static Vector3 s_MousePosition;
        internal static Vector2 s_Scroll;

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        /// <summary>
        /// Only keys count here, while Unity's anyKeyDown is also true in the frame a mouse button
        /// goes down.
        /// </summary>
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }

        public static bool GetMouseButton(int button) { return s_Mouse[button]; }
        public static bool GetMouseButtonDown(int button) { return s_MouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return s_MouseUp[button]; }

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static Vector2 mouseScrollDelta { get { return s_Scroll; } }

        /// <summary>Clears the one-frame flags at the end of a frame; keys pressed for one frame are let go.</summary>
        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode k in s_ReleaseAtEnd)
            {
                s_Held.Remove(k);
                s_Up.Add(k);
            }
            s_ReleaseAtEnd.Clear();
            for (int i = 0; i < 3; i++)
            {
                s_MouseDown[i] = false;
                s_MouseUp[i] = false;
            }
            s_Scroll = Vector2.zero;
        }

        internal static void Clear()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_ReleaseAtEnd.Clear();
            for (int i = 0; i < 3; i++)
            {
                s_Mouse[i] = false;
                s_MouseDown[i] = false;
                s_MouseUp[i] = false;
            }
            s_MousePosition = Vector3.zero;
            s_Scroll = Vector2.zero;
        }
    }
}
