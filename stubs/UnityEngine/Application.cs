// Stands in for Unity's engine types UnityEngine.Application, RuntimePlatform, PlayerPrefs, SystemInfo, Screen, QualitySettings, RemoteSettings.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public static class Application
    {
        /// <summary>The game's folder, set by the host through Engine.GameFolder.</summary>
        public static string dataPath { get { return Engine.GameFolder.Replace('\\', '/'); } }
        /// <summary>
        /// Both give the game folder itself; in Unity persistentDataPath is a per-user folder and
        /// streamingAssetsPath is the StreamingAssets folder under dataPath.
        /// </summary>
        public static string persistentDataPath { get { return dataPath; } }
        public static string streamingAssetsPath { get { return dataPath; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>Sets Engine.QuitRequested; the host ends its loop.</summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static void SetFloat(string key, float value) { s_Values[key] = value; }
        public static void SetString(string key, string value) { s_Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return s_Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return s_Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
        public static void DeleteKey(string key) { s_Values.Remove(key); }
        public static void DeleteAll() { s_Values.Clear(); }
        public static void Save() { }
    }

    public static class SystemInfo
    {
        public static int maxTextureSize { get { return 8192; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080; Unity gives the current screen or window size in pixels.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class QualitySettings
    {
        /// <summary>The middle level of three (shadows on).</summary>
        public static int GetQualityLevel() { return 1; }
    }

    /// <summary>No remote service: every key reads as 0.</summary>
    public static class RemoteSettings
    {
        public static float GetFloat(string key) { return 0f; }
    }
}
