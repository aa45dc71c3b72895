// Stands in for Unity's engine immediate-mode GUI (GUI, GUILayout, GUIUtility): texts are recorded in Engine.GUILabels, buttons answer Engine.ClickGUI.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        /// <summary>Records the button as "[label]"; true once in the frame after Engine.ClickGUI(label).</summary>
        internal static bool Button(string text)
        {
            Engine.GUILabels.Add("[" + text + "]");
            if (Engine.s_Click == null || Engine.s_Click != text) return false;
            Engine.s_Click = null;
            return true;
        }

        public static bool Button(Rect position, string text) { return Button(text); }
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(text); }
        public static void Label(string text, params GUILayoutOption[] options) { Engine.GUILabels.Add(text); }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    public static class GUIUtility
    {
        /// <summary>No IMGUI control ever holds the mouse here.</summary>
        public static int hotControl { get { return 0; } }
    }
}
