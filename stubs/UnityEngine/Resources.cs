// Stands in for the Unity engine: Resources (data/Resources/<path>.json, registered assets, blank art) and the blank placeholders for missing serialized values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        internal static Dictionary<string, Object> m_Registered = new Dictionary<string, Object>();
        internal static Dictionary<string, Object> m_Cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var t = systemTypeInstance;
            Object r;
            if (m_Registered.TryGetValue(path, out r))
            {
                if (t.IsInstanceOfType(r)) return r;
                return r is GameObject && typeof(Component).IsAssignableFrom(t) ? ((GameObject)r).GetComponent(t) : null;
            }
            string key = t.FullName + ":" + path;
            if (m_Cache.TryGetValue(key, out r)) return r;
            string last = path.Substring(path.LastIndexOf('/') + 1);
            // Other types give a blank placeholder, or null, whether or not anything lies at the
            // path. Unity returns null for a missing asset.
            if (t == typeof(TextAsset))
            {
                var file = FindFile(path, ".json", ".txt", ".bytes");
                if (file == null) return null;
                r = new TextAsset { m_Bytes = File.ReadAllBytes(file), m_Name = last };
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                var file = FindFile(path, ".json");
                if (file == null) return null;
                var so = ScriptableObject.CreateInstance(t);
                so.m_Name = last;
                var settings = new JsonSerializerSettings
                {
                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                    Converters = { new ObjectRefConverter() },
                    Error = (s, e) => { e.ErrorContext.Handled = true; }
                };
                JsonConvert.PopulateObject(File.ReadAllText(file), so, settings);
                Placeholders.Fill(so, null);
                r = so;
            }
            else if (t == typeof(Object) || t == typeof(GameObject)) r = Placeholders.AssetObject(last);
            else if (typeof(Component).IsAssignableFrom(t))
                r = Runtime.IsEngineType(t) ? Placeholders.AssetObject(last).GetComponent(t) : null;
            else r = Placeholders.Blank(t, last);
            if (r != null) m_Cache[key] = r;
            return r;
        }

        /// <summary>
        /// Unloads nothing and reports done at once. Unity frees unreferenced assets in the
        /// background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }

        static string FindFile(string path, params string[] exts)
        {
            var dir = EngineHost.DataPath;
            if (dir == null) return null;
            foreach (var e in exts)
            {
                var f = Path.Combine(dir, "Resources", path + e);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        // A reference to an asset in JSON: a string names a blank asset; anything else is left for a placeholder.
        class ObjectRefConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override bool CanWrite { get { return false; } }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.String) return Placeholders.Make(objectType, (string)reader.Value, null);
                reader.Skip();
                return null;
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { }
        }
    }

    internal static class Placeholders
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Null public or [SerializeField] fields of an Object type get a blank placeholder (the game's classes only, not the engine's bases).
        internal static void Fill(Object target, GameObject owner)
        {
            for (var t = target.GetType(); t != null && t != typeof(object) && !Runtime.IsEngineType(t); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(target) != null) continue;
                    var v = Make(f.FieldType, f.Name, owner);
                    if (v != null) f.SetValue(target, v);
                }
        }

        internal static Object Make(Type ft, string name, GameObject owner)
        {
            if (ft == typeof(GameObject) || ft == typeof(Object)) return NewObject(name, owner, true);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract) return null;
                var g = NewObject(name, owner, Runtime.IsEngineType(ft));
                return typeof(Transform).IsAssignableFrom(ft) ? (Object)g.m_Transform : g.AddComponent(ft);
            }
            return Blank(ft, name);
        }

        static GameObject NewObject(string name, GameObject owner, bool active)
        {
            var g = new GameObject(name);
            g.m_Auto = true; g.m_Rect = true; g.m_Active = active;
            g.m_Owner = owner;
            g.m_Asset = owner == null || owner.m_Asset;
            g.m_Depth = (owner != null ? owner.m_Depth : 0) + 1;
            if (owner != null) owner.m_Owned.Add(g);
            return g;
        }

        internal static GameObject AssetObject(string name)
        {
            var g = new GameObject(name);
            g.m_Auto = true; g.m_Rect = true; g.m_Asset = true;
            return g;
        }

        internal static Object Blank(Type t, string name)
        {
            Object o;
            if (t == typeof(Texture) || t == typeof(Texture2D)) o = new Texture2D(2, 2);
            else if (t == typeof(Sprite) || t == typeof(Material) || t == typeof(Mesh) || t == typeof(AudioClip) || t == typeof(TextAsset))
                o = (Object)Activator.CreateInstance(t, true);
            else return null;
            o.m_Name = name;
            return o;
        }
    }
}
