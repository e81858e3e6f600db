// Stands in for the Unity engine: namespaces that src/ only imports (UnityEngine.Networking, AOT).
using System;

namespace UnityEngine.Networking
{
    // src/ downloads with UnityEngine.WWW; this namespace is only imported.
    public class UnityWebRequest { }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
