// Stands in for the Unity engine: the engine's inner machinery (messages, coroutines, invokes, destroy, clone, placeholders, frame loop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<MonoBehaviour> starts = new List<MonoBehaviour>();
        internal static List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static List<Object> destroys = new List<Object>();
        internal static List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();
        internal static Queue<Action> posts = new Queue<Action>();
        internal static int building, frame = 1;
        internal static bool inFrame, inEof;
        internal static string pendingScene;

        internal class InvokeEntry { public MonoBehaviour owner; public MethodInfo method; public string name; public float at, repeat; }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static void Clear()
        {
            foreach (var g in objects) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
            foreach (var c in coroutines) c.m_Done = true;
            objects.Clear(); behaviours.Clear(); starts.Clear(); deferred.Clear(); coroutines.Clear(); invokes.Clear();
            destroys.Clear(); timedDestroys.Clear(); posts.Clear();
            building = 0; frame = 1; inFrame = false; inEof = false; pendingScene = null;
        }

        // ---------- reflection helpers ----------
        internal static bool IsEngineType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal); }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> d;
            if (!methodCache.TryGetValue(type, out d)) methodCache[type] = d = new Dictionary<string, MethodInfo>();
            MethodInfo found;
            if (d.TryGetValue(name, out found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(All))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
                        && (found == null || m.GetParameters().Length == 0)) found = m;
            d[name] = found;
            return found;
        }

        internal static object Call(object target, MethodInfo m, object arg)
        {
            try
            {
                var args = m.GetParameters().Length == 1 ? new object[] { arg } : null;
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e) { LogException(e); return null; }
        }

        internal static void LogException(Exception e) { Debug.LogError(e); }

        internal static void Safe(Action a) { try { a(); } catch (Exception e) { LogException(e); } }

        internal static void Send(MonoBehaviour b, string message, object arg = null)
        {
            var m = FindMethod(b.GetType(), message);
            if (m == null || (m.GetParameters().Length == 1 && message != "OnApplicationPause")) return;
            var r = Call(b, m, arg);
            if (message == "Start" && r is IEnumerator) StartCoroutine(b, (IEnumerator)r, null);
        }

        internal static T As<T>(Component c) { return c is T ? (T)(object)c : default(T); }
        internal static T[] ToArray<T>(List<Component> l)
        {
            var r = new T[l.Count];
            for (int i = 0; i < l.Count; i++) r[i] = (T)(object)l[i];
            return r;
        }

        // ---------- messages and activation ----------
        internal static bool IsLive(GameObject g) { return !g.m_Asset && !g.m_Dying && !g.m_Destroyed && g.activeInHierarchy; }

        internal static void Sync(MonoBehaviour b)
        {
            if (b.m_Deferred || b.m_Destroyed || b.m_GO == null) return;
            var g = b.m_GO;
            if (IsLive(g) && !b.m_Awoken)
            {
                b.m_Awoken = true;
                behaviours.Add(b);
                Send(b, "Awake");
            }
            bool en = !b.m_Destroyed && IsLive(g) && b.m_Enabled && b.m_Awoken;
            if (en && !b.m_Notified)
            {
                b.m_Notified = true;
                if (!b.m_Started && !b.m_StartQueued) { b.m_StartQueued = true; starts.Add(b); }
                Send(b, "OnEnable");
            }
            else if (!en && b.m_Notified)
            {
                b.m_Notified = false;
                Send(b, "OnDisable");
            }
            if (b.m_Awoken && !IsLive(g)) StopAllCoroutines(b);
        }

        internal static void SyncTree(GameObject g)
        {
            foreach (var c in g.m_Components.ToArray()) { var b = c as MonoBehaviour; if (b != null) Sync(b); }
            foreach (var t in g.m_Transform.m_Children.ToArray()) SyncTree(t.m_GO);
        }

        internal static void EndBuild()
        {
            var l = deferred.ToArray();
            deferred.Clear();
            foreach (var b in l) b.m_Deferred = false;
            foreach (var b in l) Sync(b);
        }

        static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.m_Destroyed && b.m_Started && b.m_Notified) Send(b, message);
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (var b in behaviours.ToArray()) if (!b.m_Destroyed && b.m_Awoken) Send(b, message, arg);
        }

        // ---------- components ----------
        internal static Component AddComponent(GameObject g, Type t)
        {
            if (IsNull(g)) return null;
            if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + t);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t == typeof(RectTransform)) g.m_Rect = true;
                return g.m_Transform;
            }
            if (t.Namespace == "UnityEngine.UI") g.m_Rect = true;
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(g, rt, false) == null) AddComponent(g, rt);
            var c = (Component)Activator.CreateInstance(t, true);
            c.m_GO = g;
            g.m_Components.Add(c);
            if (g.m_Auto && g.m_Depth < 2) Placeholders.Fill(c, g);
            var b = c as MonoBehaviour;
            if (b != null)
            {
                if (building > 0) { b.m_Deferred = true; deferred.Add(b); }
                else Sync(b);
            }
            return c;
        }

        static bool IsNull(Object o) { return Object.IsNull(o); }

        static bool Match(GameObject g, Component c, Type t)
        {
            if (c == g.m_Transform && t == typeof(RectTransform) && !g.m_Rect) return false;
            return t.IsInstanceOfType(c);
        }

        /// <summary>
        /// Engine components missing from a placeholder object are created on lookup, by
        /// GetComponent, GetComponentInChildren and GetComponentInParent alike. Unity's lookups
        /// never add a component.
        /// </summary>
        static bool CanAutoAdd(GameObject g, Type t)
        {
            return g.m_Auto && !g.m_Destroyed && IsEngineType(t) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
                && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
        }

        internal static Component GetComponent(GameObject g, Type t, bool auto)
        {
            if (g == null) return null;
            foreach (var c in g.m_Components) if (Match(g, c, t)) return c;
            return auto && CanAutoAdd(g, t) ? AddComponent(g, t) : null;
        }

        internal static List<Component> GetComponents(GameObject g, Type t, bool children, bool includeInactive)
        {
            var l = new List<Component>();
            Collect(g, t, children, includeInactive, l);
            return l;
        }

        static void Collect(GameObject g, Type t, bool children, bool includeInactive, List<Component> l)
        {
            if (children && !includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.m_Components) if (Match(g, c, t)) l.Add(c);
            if (children) foreach (var ch in g.m_Transform.m_Children) Collect(ch.m_GO, t, true, includeInactive, l);
        }

        internal static Component GetComponentInChildren(GameObject g, Type t, bool includeInactive)
        {
            var l = GetComponents(g, t, true, includeInactive);
            if (l.Count > 0) return l[0];
            return (includeInactive || g.activeInHierarchy) && CanAutoAdd(g, t) ? AddComponent(g, t) : null;
        }

        internal static Component GetComponentInParent(GameObject g, Type t)
        {
            for (Transform tr = g.m_Transform; tr != null; tr = tr.m_Parent)
            {
                if (!tr.m_GO.activeInHierarchy) continue;
                var c = GetComponent(tr.m_GO, t, false);
                if (c != null) return c;
            }
            return CanAutoAdd(g, t) ? AddComponent(g, t) : null;
        }

        internal static void SendMessage(GameObject g, string name, object value)
        {
            bool any = false;
            if (g.activeInHierarchy)
                foreach (var c in g.m_Components.ToArray())
                {
                    var b = c as MonoBehaviour;
                    if (b == null || b.m_Destroyed) continue;
                    var m = FindMethod(b.GetType(), name);
                    if (m == null) continue;
                    any = true;
                    Call(b, m, value);
                }
            if (!any) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (var g in objects)
            {
                if (g.m_Destroyed || g.m_Asset || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) return g;
                foreach (var c in g.m_Components) if (Match(g, c, type)) return c;
            }
            return null;
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays, bool sync)
        {
            Vector3 pos = t.position, scale = t.lossyScale;
            Quaternion rot = t.rotation;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            t.m_Parent = p;
            if (p != null) p.m_Children.Add(t);
            if (worldPositionStays)
            {
                t.position = pos;
                t.rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                t.m_LocalScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            if (sync && t.m_GO != null) SyncTree(t.m_GO);
        }

        // ---------- destroy ----------
        internal static void Destroy(Object o, float t)
        {
            if (IsNull(o)) return;
            if (t > 0) timedDestroys.Add(new KeyValuePair<Object, float>(o, Time.time + t));
            else if (!destroys.Contains(o)) destroys.Add(o);
        }

        internal static void ProcessDestroys()
        {
            while (destroys.Count > 0)
            {
                var l = destroys.ToArray();
                destroys.Clear();
                foreach (var o in l) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (IsNull(o)) return;
            var g = o as GameObject;
            var c = o as Component;
            // Destroying a Transform here destroys its whole GameObject. Unity refuses and logs an
            // error.
            if (g != null) DestroyGameObject(g);
            else if (c is Transform) DestroyGameObject(c.m_GO);
            else if (c != null) DestroyComponent(c);
            else o.m_Destroyed = true;
        }

        static void MarkDying(GameObject g)
        {
            g.m_Dying = true;
            foreach (var t in g.m_Transform.m_Children) MarkDying(t.m_GO);
        }

        static void CallOnDestroy(GameObject g)
        {
            foreach (var c in g.m_Components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b != null && b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy");
            }
            foreach (var t in g.m_Transform.m_Children.ToArray()) CallOnDestroy(t.m_GO);
        }

        static void MarkDestroyed(GameObject g)
        {
            g.m_Destroyed = true;
            foreach (var c in g.m_Components)
            {
                c.m_Destroyed = true;
                var b = c as MonoBehaviour;
                if (b != null) StopAllCoroutines(b);
            }
            foreach (var t in g.m_Transform.m_Children.ToArray()) MarkDestroyed(t.m_GO);
            foreach (var p in g.m_Owned.ToArray()) DestroyGameObject(p);
        }

        internal static void DestroyGameObject(GameObject g)
        {
            if (g == null || g.m_Destroyed || g.m_Dying) return;
            MarkDying(g);
            SyncTree(g);
            CallOnDestroy(g);
            var t = g.m_Transform;
            if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
            if (g.m_Owner != null) g.m_Owner.m_Owned.Remove(g);
            MarkDestroyed(g);
        }

        static void DestroyComponent(Component c)
        {
            var b = c as MonoBehaviour;
            if (b != null)
            {
                if (b.m_Notified) { b.m_Notified = false; Send(b, "OnDisable"); }
                StopAllCoroutines(b);
                if (b.m_Awoken) Send(b, "OnDestroy");
            }
            c.m_Destroyed = true;
            if (c.m_GO != null) c.m_GO.m_Components.Remove(c);
        }

        // ---------- clone ----------
        internal static Object Clone(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcRoot = original as GameObject ?? (original is Component ? ((Component)original).m_GO : null);
            if (srcRoot == null)
            {
                // Objects outside the scene are copied with MemberwiseClone, so reference fields
                // such as lists stay shared with the original. Unity copies the serialized data
                // into a separate object.
                var o = original.ShallowCopy();
                o.m_Name = original.m_Name + "(Clone)";
                return o;
            }
            var set = new List<GameObject>();
            CollectClone(srcRoot, set);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            foreach (var g in set)
            {
                var ng = new GameObject(g.m_Name);
                ng.m_Active = g.m_Active; ng.m_Auto = g.m_Auto; ng.m_Rect = g.m_Rect; ng.m_Depth = g.m_Depth;
                map[g] = ng;
                RectTransform st = g.m_Transform, nt = ng.m_Transform;
                nt.m_LocalPosition = st.m_LocalPosition; nt.m_LocalRotation = st.m_LocalRotation;
                nt.m_LocalScale = st.m_LocalScale; nt.m_SizeDelta = st.m_SizeDelta;
                map[st] = nt;
                foreach (var c in g.m_Components)
                {
                    if (c == st) continue;
                    var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    nc.m_GO = ng;
                    if (c is Behaviour) ((Behaviour)nc).m_Enabled = ((Behaviour)c).m_Enabled;
                    ng.m_Components.Add(nc);
                    map[c] = nc;
                    pairs.Add(new KeyValuePair<Component, Component>(c, nc));
                }
            }
            foreach (var g in set)
            {
                var ng = (GameObject)map[g];
                foreach (var ch in g.m_Transform.m_Children)
                {
                    object nch;
                    if (!map.TryGetValue(ch, out nch)) continue;
                    ((Transform)nch).m_Parent = ng.m_Transform;
                    ng.m_Transform.m_Children.Add((Transform)nch);
                }
                object no;
                if (g.m_Owner != null && map.TryGetValue(g.m_Owner, out no)) { ng.m_Owner = (GameObject)no; ng.m_Owner.m_Owned.Add(ng); }
            }
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            var root = (GameObject)map[srcRoot];
            root.m_Name = srcRoot.m_Name + "(Clone)";
            if (parent != null) SetParent(root.m_Transform, parent, worldSpace, false);
            if (setPose) { root.m_Transform.position = pos; root.m_Transform.rotation = rot; }
            if (building > 0)
            {
                foreach (var p in pairs) { var b = p.Value as MonoBehaviour; if (b != null) { b.m_Deferred = true; deferred.Add(b); } }
            }
            else
            {
                SyncTree(root);
                foreach (var g in set) { var ng = (GameObject)map[g]; if (ng.m_Owner != null && ng.m_Transform.m_Parent == null) SyncTree(ng); }
            }
            return original is GameObject ? (Object)root : (Object)map[original];
        }

        static void CollectClone(GameObject g, List<GameObject> set)
        {
            if (set.Contains(g)) return;
            set.Add(g);
            foreach (var t in g.m_Transform.m_Children) CollectClone(t.m_GO, set);
            foreach (var o in g.m_Owned) CollectClone(o, set);
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Transform) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    // Every instance field is copied, including private, non-serialized and
                    // dictionary fields. Unity's Instantiate copies only serialized fields.
                    if (f.IsLiteral) continue;
                    f.SetValue(dst, MapValue(f.GetValue(src), map));
                }
        }

        static object MapValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object) { object m; return map.TryGetValue(v, out m) ? m : v; }
            if (v is UnityEventBase) return ((UnityEventBase)v).CloneEvent(map);
            var a = v as Array;
            if (a != null && a.Rank == 1)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(MapValue(a.GetValue(i), map), i);
                return na;
            }
            var vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(vt);
                foreach (DictionaryEntry e in (IDictionary)v) nd[e.Key] = MapValue(e.Value, map);
                return nd;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (var e in (IList)v) nl.Add(MapValue(e, map));
                return nl;
            }
            return v;
        }

        // ---------- coroutines ----------
        static int CurFrame() { return inFrame ? frame : frame - 1; }

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string name)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: routine is null"); return null; }
            if (IsNull(b) || !IsLive(b.m_GO))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (b != null && b.m_GO != null ? b.m_GO.m_Name : "") + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = b, m_Root = routine, m_Name = name };
            c.m_Stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour b, string methodName, object value)
        {
            var m = FindMethod(b.GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var e = Call(b, m, value) as IEnumerator;
            return e == null ? null : StartCoroutine(b, e, methodName);
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (IsNull(c.m_Owner)) { c.m_Done = true; break; }
                var top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); c.m_Done = true; break; }
                if (c.m_Done) break;
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) c.m_Done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction)) { c.m_Stack.Push((IEnumerator)y); continue; }
                c.m_Wait = y;
                c.m_WaitFrame = CurFrame();
                c.m_WaitInEof = inEof;
                c.m_WaitUntil = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).m_Seconds : 0f;
                break;
            }
        }

        static bool Ready(Coroutine c, bool eof)
        {
            var y = c.m_Wait;
            if (y is WaitForEndOfFrame) return eof && (frame > c.m_WaitFrame || !c.m_WaitInEof);
            if (eof) return false;
            if (y is Coroutine) return ((Coroutine)y).m_Done;
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            if (frame <= c.m_WaitFrame) return false;
            if (y is WaitForSeconds) return Time.time + 1e-4f >= c.m_WaitUntil;
            if (y is CustomYieldInstruction) return !((CustomYieldInstruction)y).keepWaiting;
            return true;
        }

        static void RunCoroutines(bool eof)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.m_Done) continue;
                bool ready;
                try { ready = Ready(c, eof); }
                catch (Exception e) { LogException(e); c.m_Done = true; continue; }
                if (ready) Step(c);
            }
            coroutines.RemoveAll(x => x.m_Done);
        }

        internal static void StopCoroutines(MonoBehaviour b, IEnumerator routine, Coroutine co, string name)
        {
            foreach (var c in coroutines)
                if (c.m_Owner == (object)b && ((routine != null && c.m_Root == routine) || (co != null && c == co) || (name != null && c.m_Name == name)))
                    c.m_Done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour b)
        {
            foreach (var c in coroutines) if (c.m_Owner == (object)b) c.m_Done = true;
        }

        // ---------- invokes ----------
        internal static void Invoke(MonoBehaviour b, string name, float time, float repeat)
        {
            var m = FindMethod(b.GetType(), name);
            if (m == null || m.GetParameters().Length != 0)
            {
                Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            invokes.Add(new InvokeEntry { owner = b, method = m, name = name, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour b, string name)
        {
            invokes.RemoveAll(e => e.owner == (object)b && (name == null || e.name == name));
        }

        internal static bool IsInvoking(MonoBehaviour b, string name)
        {
            return invokes.Exists(e => e.owner == (object)b && (name == null || e.name == name));
        }

        static void RunInvokes()
        {
            var due = invokes.FindAll(e => e.at <= Time.time + 1e-4f);
            due.Sort((a, b) => a.at.CompareTo(b.at));
            foreach (var e in due)
            {
                if (!invokes.Contains(e)) continue;
                if (IsNull(e.owner)) { invokes.Remove(e); continue; }
                if (e.repeat > 0) e.at += e.repeat; else invokes.Remove(e);
                Call(e.owner, e.method, null);
            }
            invokes.RemoveAll(e => IsNull(e.owner));
        }

        // ---------- frame ----------
        internal static void RunFrame()
        {
            if (inFrame) return;
            inFrame = true;
            try
            {
                ProcessDestroys();
                int n = posts.Count;
                for (int i = 0; i < n && posts.Count > 0; i++) Safe(posts.Dequeue());
                RunStarts();
                // FixedUpdate runs exactly once per frame, before Update. Unity runs it on a fixed
                // timestep, so it can run zero or several times in a frame.
                Broadcast("FixedUpdate");
                Broadcast("Update");
                RunCoroutines(false);
                RunInvokes();
                foreach (var d in timedDestroys.ToArray())
                    if (d.Value <= Time.time + 1e-4f) { timedDestroys.Remove(d); Destroy(d.Key, 0f); }
                Broadcast("LateUpdate");
                // OnGUI is called once per frame. Unity calls it once per GUI event, which is
                // several times a frame.
                Broadcast("OnGUI");
                inEof = true;
                RunCoroutines(true);
                inEof = false;
                ProcessDestroys();
                while (pendingScene != null)
                {
                    var s = pendingScene;
                    pendingScene = null;
                    SceneManagement.SceneManager.DoLoad(s);
                    ProcessDestroys();
                }
                behaviours.RemoveAll(b => b.m_Destroyed);
                objects.RemoveAll(g => g.m_Destroyed);
            }
            finally
            {
                inEof = false;
                inFrame = false;
                frame++;
                Time.m_Time += Time.deltaTime;
                Time.m_UnscaledTime += Time.unscaledDeltaTime;
            }
        }

        static void RunStarts()
        {
            while (starts.Count > 0)
            {
                var l = starts.ToArray();
                starts.Clear();
                foreach (var b in l)
                {
                    b.m_StartQueued = false;
                    if (b.m_Destroyed || !b.m_Notified || b.m_Started) continue;
                    b.m_Started = true;
                    Send(b, "Start");
                }
            }
        }
    }
}
