// Stands in for the Unity engine: asset types (Texture, Texture2D, Sprite, Material, Mesh, AudioClip, TextAsset, ScriptableObject).
using System;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width = 2, m_Height = 2;
        internal Texture() { }
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
    }

    public sealed class Sprite : Object
    {
        internal Texture2D m_Texture;
        internal Rect m_Rect;
        internal Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Name = texture != null ? texture.name : "" };
        }
    }

    public class Material : Object
    {
        internal Material() { }
        public Texture mainTexture { get; set; }
        /// <summary>
        /// Only _MainTex is kept and any other name is ignored, while Unity sets whichever texture
        /// property is named on the material.
        /// </summary>
        public void SetTexture(string name, Texture value) { if (name == "_MainTex") mainTexture = value; }
    }

    public sealed class Mesh : Object
    {
        public Mesh() { }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        public TextAsset() { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            o.m_Name = "";
            return o;
        }
    }
}
