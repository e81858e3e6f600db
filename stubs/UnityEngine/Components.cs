// Stands in for the Unity engine: rendering, animation, audio, physics and canvas components (they keep the values set on them; nothing is drawn).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        internal Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        internal Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        internal string m_State;
        /// <summary>
        /// A trigger stays set here until SetBool clears it; Unity resets a trigger once a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) { m_Bools[name] = true; }
        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(name, out v) && v; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { float v; return m_Floats.TryGetValue(name, out v) ? v : 0f; }
        public void Play(string stateName) { m_State = stateName; }
    }

    public sealed class AnimationState
    {
        public float speed = 1f;
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        internal Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        internal string m_Playing;
        public WrapMode wrapMode { get; set; }
        public bool Play() { m_Playing = ""; return true; }
        public bool Play(string animation) { m_Playing = animation; return true; }
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                // An unknown name creates and keeps a new state here; Unity returns null for a
                // clip the component does not hold.
                if (!m_States.TryGetValue(name, out s)) m_States[name] = s = new AnimationState();
                return s;
            }
        }
        public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States.Values).GetEnumerator(); }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class Light : Behaviour
    {
        public float range { get; set; } = 10f;
    }

    public sealed class AudioSource : Behaviour
    {
        internal bool m_Playing;
        internal AudioClip m_LastOneShot;
        public float volume { get; set; } = 1f;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get { return m_Playing; } }
        public void Play() { m_Playing = clip != null; }
        public void Stop() { m_Playing = false; }
        public void PlayOneShot(AudioClip clip) { m_LastOneShot = clip; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { m_LastOneShot = clip; }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public sealed class ParticleSystem : Component
    {
        internal float m_StartSpeed = 5f, m_Rate = 10f;
        internal bool m_Playing = true;

        public struct MainModule
        {
            internal ParticleSystem m_PS;
            public float startSpeedMultiplier { get { return m_PS.m_StartSpeed; } set { m_PS.m_StartSpeed = value; } }
        }
        public struct EmissionModule
        {
            internal ParticleSystem m_PS;
            public float rateOverTimeMultiplier { get { return m_PS.m_Rate; } set { m_PS.m_Rate = value; } }
        }
        public MainModule main { get { return new MainModule { m_PS = this }; } }
        public EmissionModule emission { get { return new EmissionModule { m_PS = this }; } }
        public float emissionRate { get { return m_Rate; } set { m_Rate = value; } }
        public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        public void Stop() { m_Playing = false; }
        public void Play() { m_Playing = true; }
        public bool isPlaying { get { return m_Playing; } }
    }
}
