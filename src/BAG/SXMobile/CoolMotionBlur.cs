using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Motion-blur image effect: Strength is the full strength, SetStrength the one applied now.
    /// </summary>
    public class CoolMotionBlur : MonoBehaviour
    {
        public float strength = 0.5f;
        private float currentStrength;

        public float Strength { get { return strength; } }

        public void SetStrength(float value)
        {
            currentStrength = value;
        }
    }
}
