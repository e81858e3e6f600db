// Stands in for the Unity engine: static services (Debug, Time, Application, Screen, Input, PlayerPrefs, SystemInfo, GUI), enums and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string prefix, object message)
        {
            var line = prefix + (message == null ? "Null" : message.ToString());
            EngineHost.Log.Add(line);
            Console.Out.WriteLine(line);
        }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("[W] ", message); }
        public static void LogWarning(object message, Object context) { Write("[W] ", message); }
        public static void LogError(object message) { Write("[E] ", message); }
        public static void LogError(object message, Object context) { Write("[E] ", message); }
    }

    public static class Time
    {
        internal static float m_Time, m_UnscaledTime, m_TimeScale = 1f;
        internal const float Step = 1f / 30f;
        public static float time { get { return m_Time; } }
        /// <summary>
        /// Always a fixed 1/30 s step scaled by timeScale, unlike Unity, where the step varies from
        /// frame to frame.
        /// </summary>
        public static float deltaTime { get { return Step * m_TimeScale; } }
        public static float unscaledDeltaTime { get { return Step; } }
        public static float timeScale { get { return m_TimeScale; } set { m_TimeScale = value < 0 ? 0 : value; } }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, WebGLPlayer = 17
    }

    public static class Application
    {
        internal static string m_PersistentDataPath = "";
        /// <summary>
        /// Always Android, unlike Unity, which reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string version
        {
            get { string v; return EngineHost.Settings != null && EngineHost.Settings.TryGetValue("version", out v) ? v : ""; }
        }
        public static string persistentDataPath { get { return m_PersistentDataPath; } }
        public static int targetFrameRate { get; set; }
        public static void OpenURL(string url) { Debug.Log("[APPLICATION] OpenURL " + url); }
        public static void Quit()
        {
            EngineHost.m_QuitRequested = true;
            Runtime.SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, unlike Unity, which reports the actual screen size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        // The touches of one frame, queued by the host (EngineHost.Drag) for the next frame it runs.
        internal static List<Touch> m_Touches = new List<Touch>();
        internal static int m_Frame, m_Generation;
        static List<Touch> Current { get { return m_Frame == Runtime.frame && m_Generation == EngineHost.Generation ? m_Touches : new List<Touch>(); } }
        public static int touchCount { get { return Current.Count; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= Current.Count) throw new ArgumentException("Index out of bounds.");
            return Current[index];
        }
        /// <summary>
        /// Always zero, unlike Unity, which tracks the pointer.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }
        static Store s = new Store();
        static string FilePath { get { return string.IsNullOrEmpty(Application.persistentDataPath) ? null : Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        internal static void Load()
        {
            s = new Store();
            var p = FilePath;
            if (p != null && File.Exists(p))
            {
                try { s = JsonConvert.DeserializeObject<Store>(File.ReadAllText(p)) ?? new Store(); }
                catch (Exception e) { Debug.LogError("[PLAYERPREFS] " + e.Message); }
            }
        }
        public static void Save()
        {
            var p = FilePath;
            if (p == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, JsonConvert.SerializeObject(s));
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { int v; return s.ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { float v; return s.floats.TryGetValue(key, out v) ? v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return s.strings.TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// Each set writes the file at once, whereas Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); s.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); s.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); s.strings[key] = value; Save(); }
        public static bool HasKey(string key) { return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); }
        public static void DeleteKey(string key) { Remove(key); Save(); }
        static void Remove(string key) { s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); }
    }

    public static class SystemInfo
    {
        internal static string m_Id;
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (m_Id != null) return m_Id;
                var dir = Application.persistentDataPath;
                var p = string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "device-id.txt");
                if (p != null && File.Exists(p)) return m_Id = File.ReadAllText(p).Trim();
                m_Id = Guid.NewGuid().ToString("N");
                if (p != null) { Directory.CreateDirectory(dir); File.WriteAllText(p, m_Id); }
                return m_Id;
            }
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>
        /// Draws nothing, unlike Unity.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}
