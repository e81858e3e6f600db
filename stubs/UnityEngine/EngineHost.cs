// Stands in for the Unity engine: the host API that the Player and the tests use to drive the engine stand-in (scenes, frames, reset).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static Dictionary<string, string> Settings = new Dictionary<string, string>();
        public static readonly List<string> Log = new List<string>();
        internal static bool m_QuitRequested;
        static string m_DataPath;
        static int m_Generation;

        public static string DataPath
        {
            get { if (m_DataPath == null) m_DataPath = FindData(Directory.GetCurrentDirectory()) ?? FindData(AppContext.BaseDirectory); return m_DataPath; }
            set { m_DataPath = value; }
        }

        static string FindData(string dir)
        {
            for (var d = dir; !string.IsNullOrEmpty(d); d = Path.GetDirectoryName(d))
                if (File.Exists(Path.Combine(d, "data", "title.json")) || Directory.Exists(Path.Combine(d, "data", "Resources"))) return Path.Combine(d, "data");
            return null;
        }

        public static int Generation { get { return m_Generation; } }

        public static void Reset(string persistentDataPath)
        {
            Runtime.Clear();
            Resources.m_Registered.Clear();
            Resources.m_Cache.Clear();
            SceneManager.ClearEvents();
            Time.m_Time = 0; Time.m_UnscaledTime = 0; Time.m_TimeScale = 1f;
            Random.Reset();
            m_QuitRequested = false;
            Log.Clear();
            Application.m_PersistentDataPath = persistentDataPath ?? "";
            if (!string.IsNullOrEmpty(persistentDataPath)) Directory.CreateDirectory(persistentDataPath);
            SystemInfo.m_Id = null;
            PlayerPrefs.Load();
            m_Generation++;
        }

        public static void RegisterScene(string name, Action build) { SceneManager.m_Scenes[name] = build; }

        public static GameObject SceneObject(string name, Transform parent = null, bool active = true)
        {
            var g = new GameObject(name);
            g.m_Auto = true; g.m_Rect = true; g.m_Active = active;
            if (parent != null)
            {
                g.m_Asset = parent.m_GO.m_Asset;
                Runtime.SetParent(g.m_Transform, parent, false, false);
            }
            return g;
        }

        public static GameObject Prefab(string name)
        {
            var g = new GameObject(name);
            g.m_Auto = true; g.m_Rect = true; g.m_Asset = true;
            return g;
        }

        public static void RegisterResource(string path, Object asset) { Resources.m_Registered[path] = asset; }

        public static void RunFrame() { Runtime.RunFrame(); }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Runtime.RunFrame(); }
        public static void Post(Action action) { Runtime.posts.Enqueue(action); }
        public static int PendingPosts { get { return Runtime.posts.Count; } }
        public static bool QuitRequested { get { return m_QuitRequested; } }

        public static IEnumerable<GameObject> AllObjects
        {
            get { foreach (var g in Runtime.objects.ToArray()) if (!g.m_Destroyed && !g.m_Asset) yield return g; }
        }

        // For the Player's button list: how many listeners an event holds (UnityEvent has no public count).
        public static int ListenerCount(UnityEventBase e) { return e == null ? 0 : e.m_Calls.Count; }
        // Coroutines and invokes still pending (the Player runs frames until these settle).
        public static int PendingCoroutines { get { return Runtime.coroutines.FindAll(c => !c.m_Done).Count; } }
        public static int PendingInvokes { get { return Runtime.invokes.Count; } }
        // A finger drag on the screen: one touch Moved by (dx, dy) pixels during the next frame (the Player's "EngineHost.Drag -30").
        public static void Drag(float dx, float dy = 0f)
        {
            if (Input.m_Frame != Runtime.frame || Input.m_Generation != m_Generation) Input.m_Touches = new List<Touch>();
            Input.m_Frame = Runtime.frame; Input.m_Generation = m_Generation;
            Input.m_Touches.Add(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(dx, dy) });
        }
        // For the Player's show: the state an Animator was last told to play (null when none).
        public static string AnimatorState(Animator a) { return a == null ? null : a.m_State; }
    }
}
