// Stands in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get { var c = this as Component; return c != null ? (c.m_GO != null ? c.m_GO.m_Name : "") : m_Name; }
            set { var c = this as Component; if (c == null) m_Name = value; else if (c.m_GO != null) c.m_GO.m_Name = value; }
        }

        internal static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && (object)o == null) return false;
            return this == o;
        }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static Object Instantiate(Object original) { return Runtime.Clone(original, null, false, false, default(Vector3), default(Quaternion)); }
        public static Object Instantiate(Object original, Transform parent) { return Runtime.Clone(original, parent, false, false, default(Vector3), default(Quaternion)); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Runtime.Clone(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion)); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Runtime.Clone(original, null, true, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Runtime.Clone(original, parent, true, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        public static void Destroy(Object obj) { Runtime.Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Runtime.Destroy(obj, t); }
        /// <summary>
        /// Any GameObject gets the flag, root or child, and a component flags its own GameObject.
        /// Unity keeps only root objects and warns for the others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? ((target is Component) ? ((Component)target).m_GO : null);
            if (g != null) g.m_Dont = true;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return Runtime.FindObjectOfType(type); }
    }

    public sealed class GameObject : Object
    {
        internal RectTransform m_Transform;
        internal List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal bool m_Asset, m_Auto, m_Dont, m_Rect, m_Dying;
        internal int m_Depth;
        internal GameObject m_Owner;
        internal List<GameObject> m_Owned = new List<GameObject>();

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            m_Name = name;
            // Every object gets a RectTransform, while Unity gives a plain Transform unless a UI
            // component needs a RectTransform. Lookups treat it as a RectTransform only once
            // m_Rect is set.
            m_Transform = new RectTransform();
            m_Transform.m_GO = this;
            m_Components.Add(m_Transform);
            Runtime.objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { return m_Active && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GO.activeInHierarchy); }
        }
        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Runtime.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return Runtime.AddComponent(this, componentType); }
        public T GetComponent<T>() { return Runtime.As<T>(GetComponent(typeof(T))); }
        public Component GetComponent(Type type) { return Runtime.GetComponent(this, type, true); }
        public T[] GetComponents<T>() { return Runtime.ToArray<T>(Runtime.GetComponents(this, typeof(T), false, false)); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return Runtime.As<T>(Runtime.GetComponentInChildren(this, typeof(T), includeInactive)); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Runtime.ToArray<T>(Runtime.GetComponents(this, typeof(T), true, includeInactive)); }
        public T GetComponentInParent<T>() { return Runtime.As<T>(Runtime.GetComponentInParent(this, typeof(T))); }
        public void SendMessage(string methodName) { Runtime.SendMessage(this, methodName, null); }
        public void SendMessage(string methodName, object value) { Runtime.SendMessage(this, methodName, value); }
    }

    public class Component : Object
    {
        internal GameObject m_GO;
        public Transform transform { get { return m_GO != null ? m_GO.m_Transform : null; } }
        public GameObject gameObject { get { return m_GO; } }
        public T GetComponent<T>() { return m_GO.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GO.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GO.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GO.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GO.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GO.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GO.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GO.GetComponentInParent<T>(); }
        public void SendMessage(string methodName) { m_GO.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GO.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null) Runtime.Sync(mb);
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && m_GO != null && m_GO.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Notified, m_Started, m_StartQueued, m_Deferred;

        public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return Runtime.StartCoroutine(this, methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value) { return Runtime.StartCoroutine(this, methodName, value); }
        public void StopCoroutine(IEnumerator routine) { Runtime.StopCoroutines(this, routine, null, null); }
        public void StopCoroutine(Coroutine routine) { Runtime.StopCoroutines(this, null, routine, null); }
        public void StopCoroutine(string methodName) { Runtime.StopCoroutines(this, null, null, methodName); }
        public void StopAllCoroutines() { Runtime.StopAllCoroutines(this); }
        public void Invoke(string methodName, float time) { Runtime.Invoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Runtime.Invoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Runtime.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Runtime.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Runtime.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Runtime.IsInvoking(this, methodName); }
        public static void print(object message) { Debug.Log(message); }
    }
}
