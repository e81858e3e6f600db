using UnityEngine;

namespace BAG.SXMobile.Data
{
    /// <summary>
    /// Live stats of a bike during a race. The stat-level values (spd, acc, grp of BikeStattsLevel250/450) are read as
    /// percent of the base stats: spd 80 gives 80% of the base maximum speed.
    /// </summary>
    public class BikeStats
    {
        /// <summary>
        /// Boost stays within 0..MaxBoost.
        /// </summary>
        public const float MaxBoost = 100f;

        private readonly BikeBaseStatsScriptableObject baseStats;
        private float maxSpeed;
        private float acceleration;
        private float grip = 1f;
        private float actualBoost;
        private BikeCategory category;

        public BikeStats(BikeBaseStatsScriptableObject baseStats)
        {
            this.baseStats = baseStats;
            maxSpeed = baseStats.maxSpeed;
            acceleration = baseStats.acceleration;
            category = baseStats.category;
        }

        public float MinSpeed { get { return baseStats.minSpeed; } }
        public float MaxSpeed { get { return maxSpeed; } }
        public float Acceleration { get { return acceleration; } }
        public float Grip { get { return grip; } }
        public float ActualBoost { get { return actualBoost; } }

        public void SetMaxSpeed(float value)
        {
            // The value is a percent of base max speed, never below base min speed. Example: base
            // 50 at 80 gives 40.
            maxSpeed = Mathf.Max(baseStats.minSpeed, baseStats.maxSpeed * value / 100f);
        }

        public void SetAcceleration(float value)
        {
            // The value is a percent of base acceleration: 120 gives 1.2 times the base.
            acceleration = baseStats.acceleration * value / 100f;
        }

        public void SetGrip(float value)
        {
            // Grip is the value as a fraction, not scaled by any base stat: 100 gives 1.
            grip = value / 100f;
        }

        public void SetCategory(BikeCategory value)
        {
            category = value;
        }

        public void AddBoost(float value)
        {
            // Clamped, so overfilling stops at MaxBoost and a negative value stops at 0.
            actualBoost = Mathf.Clamp(actualBoost + value, 0, MaxBoost);
        }

        public void UseBoost(float value)
        {
            actualBoost = Mathf.Max(0, actualBoost - value);
        }
    }
}
