using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Small helpers for the scene list: the game's component types are resolved by name at run time and
/// their serialized fields are set by name, so Player builds whatever part of src/ compiles.
/// </summary>
public static partial class Scenes
{
    static Dictionary<string, Type> gameTypes;
    static HashSet<string> missing = new HashSet<string>();
    static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    static List<Component> built = new List<Component>();
    static HashSet<GameObject> mine = new HashSet<GameObject>();

    /// <summary>A type of the game's assembly by name ("PaddockHandler", "BAG.SXMobile.BikeController").</summary>
    public static Type GameType(string name)
    {
        if (gameTypes == null)
        {
            gameTypes = new Dictionary<string, Type>();
            Type[] types = new Type[0];
            try { types = Assembly.Load("Game").GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
            catch (Exception) { }
            foreach (var t in types)
            {
                gameTypes[t.FullName.Replace('+', '.')] = t;
                if (t.DeclaringType == null || !gameTypes.ContainsKey(t.Name)) gameTypes[t.Name] = t;
            }
        }
        Type r;
        return gameTypes.TryGetValue(name, out r) ? r : null;
    }

    static void Missing(string what)
    {
        if (missing.Add(what)) Debug.LogWarning("[PLAYER] Scene content skipped, not in the game: " + what);
    }

    /// <summary>A scene object (under a prefab parent it belongs to that prefab) with the game's components named.</summary>
    static GameObject O(string name, GameObject parent = null, bool active = true, params string[] components)
    {
        var go = EngineHost.SceneObject(name, parent == null ? null : parent.transform, active);
        mine.Add(go);
        foreach (var c in components) A(go, c);
        return go;
    }

    /// <summary>An asset with the game's components; made once per start, kept by name.</summary>
    static GameObject Pf(string name, params string[] components)
    {
        GameObject p;
        if (prefabs.TryGetValue(name, out p) && p != null) return p;
        p = EngineHost.Prefab(name);
        mine.Add(p);
        foreach (var c in components) A(p, c);
        prefabs[name] = p;
        return p;
    }

    /// <summary>Adds the game's component of that name (null and one warning when the game lacks it).</summary>
    static Component A(GameObject go, string type)
    {
        Type t = GameType(type);
        if (t == null) { Missing(type); return null; }
        var c = go.AddComponent(t);
        built.Add(c);
        return c;
    }

    /// <summary>The component of that game type on go.</summary>
    static Component C(GameObject go, string type)
    {
        Type t = GameType(type);
        return t == null || go == null ? null : go.GetComponent(t);
    }

    /// <summary>An engine component of go, added when missing.</summary>
    static T E<T>(GameObject go) where T : Component
    {
        var c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }

    /// <summary>Sets a serialized field of go's component of that game type.</summary>
    static void S(GameObject go, string type, string field, object value)
    {
        var c = C(go, type);
        if (c != null) S(c, field, value);
    }

    /// <summary>
    /// Sets a field (public or private, of the type or its bases) by name, converting the value to the
    /// field's type: a GameObject to its component, a component to its GameObject, a sequence to an
    /// array or List of those. A blank placeholder that the value replaces is destroyed.
    /// </summary>
    static void S(object target, string field, object value)
    {
        if (target == null) return;
        var f = Field(target.GetType(), field);
        if (f == null) { Missing(target.GetType().Name + "." + field); return; }
        Put(target, f, To(f.FieldType, value));
    }

    static void Put(object target, FieldInfo f, object value)
    {
        var old = Placeholder(f.GetValue(target), f.Name);
        f.SetValue(target, value);
        if (old != null && (value == null || Go(value) != old)) UnityEngine.Object.Destroy(old);
    }

    static GameObject Go(object o)
    {
        return o is GameObject ? (GameObject)o : o is Component ? ((Component)o).gameObject : null;
    }

    /// <summary>The engine's blank placeholder for a field: a root object named after the field.</summary>
    static GameObject Placeholder(object value, string field)
    {
        var go = value is UnityEngine.Object && (UnityEngine.Object)value != null ? Go(value) : null;
        return go != null && !mine.Contains(go) && go.transform.parent == null && go.name == field ? go : null;
    }

    static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        return null;
    }

    static object To(Type t, object v)
    {
        if (v == null || t.IsInstanceOfType(v)) return v;
        if (t == typeof(GameObject) && v is Component) return ((Component)v).gameObject;
        if (typeof(Component).IsAssignableFrom(t) && v is GameObject)
        {
            var go = (GameObject)v;
            var c = go.GetComponent(t);
            if (c == null && IsEngine(t) && !t.IsAbstract) c = go.AddComponent(t);
            return c;
        }
        if (t.IsEnum && v is string) return Enum.Parse(t, (string)v);
        if (v is IEnumerable && !(v is string))
        {
            Type e = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
            if (e != null)
            {
                var items = ((IEnumerable)v).Cast<object>().Select(x => To(e, x)).ToList();
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items) list.Add(x);
                return list;
            }
        }
        return Convert.ChangeType(v, t);
    }

    static bool IsEngine(Type t)
    {
        return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
    }

    static IEnumerable<FieldInfo> Serialized(Type t)
    {
        for (; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly)
                    yield return f;
    }

    /// <summary>
    /// For a row or template that gets cloned: each GameObject or engine-component field gets its own
    /// child object named after the field, so every clone has its own texts and buttons.
    /// </summary>
    static void Kids(GameObject go, string type, params string[] skip)
    {
        var c = C(go, type);
        if (c != null) Kids(c, go, skip);
    }

    static object Kids(object target, GameObject holder, params string[] skip)
    {
        return Kids(target, holder, false, skip);
    }

    /// <summary>Replaces the engine's placeholders (and, for a new [Serializable] value, the nulls) with children.</summary>
    static object Kids(object target, GameObject holder, bool nulls, params string[] skip)
    {
        foreach (var f in Serialized(target.GetType()))
        {
            if (skip.Contains(f.Name)) continue;
            Type t = f.FieldType;
            object v = f.GetValue(target);
            if (v == null ? !nulls : Placeholder(v, f.Name) == null) continue;
            if (t == typeof(GameObject)) Put(target, f, O(f.Name, holder));
            else if (typeof(Component).IsAssignableFrom(t) && IsEngine(t) && !t.IsAbstract && t != typeof(Transform))
                Put(target, f, To(t, O(f.Name, holder)));
        }
        return target;
    }

    /// <summary>The named fields of go's component of that game type become children of holder.</summary>
    static void Under(GameObject go, string type, GameObject holder, params string[] fields)
    {
        var c = C(go, type);
        if (c == null) return;
        foreach (var name in fields) S(c, name, O(name, holder));
    }

    static object Get(GameObject go, string type, string field)
    {
        var c = C(go, type);
        var f = c == null ? null : Field(c.GetType(), field);
        return f == null ? null : f.GetValue(c);
    }

    /// <summary>A button wired in the scene: its onClick calls that public method of target.</summary>
    static void Wire(GameObject button, Component target, string method)
    {
        if (target == null) return;
        var m = target.GetType().GetMethod(method, Type.EmptyTypes);
        if (m == null) { Missing(target.GetType().Name + "." + method); return; }
        E<UnityEngine.UI.Button>(button).onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), target, m));
    }

    /// <summary>A [Serializable] class value (BikeMenuHandler.UpgradeTupla, ...) with its objects as children of holder.</summary>
    static object Ser(Type t, GameObject holder)
    {
        return t == null ? null : Kids(Activator.CreateInstance(t), holder, true);
    }

    /// <summary>
    /// What the engine's deserialiser gives every serialized field that the scene file leaves out: an
    /// empty List or array, a nested [Serializable] class value, a linear AnimationCurve.
    /// </summary>
    static void Fill(Component c)
    {
        foreach (var f in Serialized(c.GetType()))
        {
            if (f.GetValue(c) != null) continue;
            Type t = f.FieldType;
            if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
            else if (t == typeof(AnimationCurve)) f.SetValue(c, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            else if (t.IsClass && t.IsSerializable && t.DeclaringType != null && !typeof(UnityEngine.Object).IsAssignableFrom(t)
                     && t.GetConstructor(Type.EmptyTypes) != null)
                f.SetValue(c, Ser(t, c.gameObject));
        }
    }

    /// <summary>
    /// Registers a scene whose builder ends with the Fill of every game component it added and, for a
    /// UI scene, Kids: the texts, buttons and panels it shows become children of its object (not on an
    /// object with a BikeBuilder, which destroys its children when it builds a bike).
    /// </summary>
    static void Scene(string name, Action build, bool kids = true)
    {
        EngineHost.RegisterScene(name, () =>
        {
            built.Clear();
            mine = new HashSet<GameObject>(prefabs.Values);
            build();
            foreach (var c in built.ToList())
            {
                if (c == null) continue;
                Fill(c);
                if (kids && C(c.gameObject, "BikeBuilder") == null) Kids(c, c.gameObject);
            }
            built.Clear();
        });
    }

    /// <summary>A plain object with the engine components a button row needs, and a Text child.</summary>
    static GameObject Btn(string name, GameObject parent, string label = null, bool active = true)
    {
        var go = O(name, parent, active);
        E<UnityEngine.UI.Image>(go);
        E<UnityEngine.UI.Button>(go);
        var t = E<UnityEngine.UI.Text>(O("Text", go));
        if (label != null) t.text = label;
        return go;
    }

    /// <summary>A child holding the game's UITextLocalized (a Text the code refreshes by key).</summary>
    static GameObject Loc(string name, GameObject parent)
    {
        var go = O(name, parent);
        go.AddComponent(GameType("UITextLocalized"));
        return go;
    }
}
