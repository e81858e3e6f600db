// Stands in for the Unity engine: UnityEngine.SceneManagement (scenes are built by callbacks that the host registers).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string m_Name;
        public string name { get { return m_Name; } }
    }

    public static class SceneManager
    {
        internal static Dictionary<string, Action> m_Scenes = new Dictionary<string, Action>();
        internal static Scene m_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return m_Active; }

        static bool Check(string name)
        {
            if (name != null && m_Scenes.ContainsKey(name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        public static void LoadScene(string sceneName)
        {
            if (!Check(sceneName)) return;
            // Outside a frame the scene loads at once, unlike Unity, which always defers LoadScene
            // to the next frame.
            if (Runtime.inFrame) Runtime.pendingScene = sceneName;
            else DoLoad(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Check(sceneName)) return null;
            var op = new AsyncOperation();
            Runtime.posts.Enqueue(() => { DoLoad(sceneName); op.m_Done = true; });
            return op;
        }

        internal static void ClearEvents() { sceneLoaded = null; activeSceneChanged = null; m_Active = default(Scene); }

        internal static void DoLoad(string name)
        {
            var prev = m_Active;
            foreach (var g in Runtime.objects.ToArray())
                if (!g.m_Destroyed && !g.m_Asset && g.m_Owner == null && g.m_Transform.m_Parent == null && !g.m_Dont)
                    Runtime.DestroyGameObject(g);
            Runtime.objects.RemoveAll(g => g.m_Destroyed);
            m_Active = new Scene { m_Name = name };
            Runtime.building++;
            try { m_Scenes[name](); }
            catch (Exception e) { Runtime.LogException(e); }
            finally { Runtime.building--; }
            if (Runtime.building == 0) Runtime.EndBuild();
            var loaded = sceneLoaded;
            if (loaded != null) foreach (UnityAction<Scene, LoadSceneMode> h in loaded.GetInvocationList()) Runtime.Safe(() => h(m_Active, LoadSceneMode.Single));
            var changed = activeSceneChanged;
            if (changed != null) foreach (UnityAction<Scene, Scene> h in changed.GetInvocationList()) Runtime.Safe(() => h(prev, m_Active));
        }
    }
}
