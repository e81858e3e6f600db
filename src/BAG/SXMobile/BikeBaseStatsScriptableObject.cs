using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Base physics of a bike model (data/Resources/BikeBaseStats.json).
    /// </summary>
    public class BikeBaseStatsScriptableObject : ScriptableObject
    {
        public float minSpeed;
        public float maxSpeed;
        public float acceleration;
        public BikeCategory category;
    }
}
