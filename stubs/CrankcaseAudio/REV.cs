// Stand-in for the Crankcase REV engine-sound plugin (CrankcaseAudio.Unity): keeps the values set on it, plays nothing.
using UnityEngine;

namespace CrankcaseAudio.Unity
{
    public class REVEnginePlayer : MonoBehaviour
    {
        public enum eState { Stopped, Running, Paused }

        public eState State { get; private set; }
        public float Volume { get; set; }
        public float Throttle { get; set; }
        public float Velocity { get; set; }
        public float Rpm { get; set; }
        public int Gear { get; set; }
        /// <summary>The loaded model's physics data (here: the model bytes); null before a load.</summary>
        public object PhysicsControlData { get; private set; }

        public void LoadModelFileData(byte[] data)
        {
            PhysicsControlData = data;
            Debug.Log("[REV] Engine model loaded: " + (data == null ? 0 : data.Length) + " bytes");
        }

        public void StartEngine() { State = eState.Running; }
        public void PauseEngine() { State = eState.Paused; }
    }

    public class REVPhysicsSimulator : MonoBehaviour
    {
        object physicsControlData;
        bool running;

        public void LoadWithPhysicsControlData(object data) { physicsControlData = data; }
        public void StartEngine() { running = true; }
    }
}
