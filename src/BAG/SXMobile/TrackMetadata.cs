using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Animation trigger at a control point (CurveLeft, CurveMiddel, CurveRight, Straight, JumpStart, JumpMiddel, JumpEnd).
    /// </summary>
    public class TrackAnimationMetadata : CurvyMetadataBase
    {
        public string AnimationTriggerName;
    }

    /// <summary>
    /// Particles played when a bike reaches the control point.
    /// </summary>
    public class TrackParticleTrigger : CurvyMetadataBase
    {
        public List<ParticleSystem> particles = new List<ParticleSystem>();

        public void RunParticles()
        {
            for (int i = 0; i < particles.Count; i++)
            {
                particles[i].Play();
            }
        }
    }

    /// <summary>
    /// Kind of track section that starts at the control point.
    /// </summary>
    public class TrackSectionTypeMetadata : CurvyMetadataBase
    {
        public TrackSectionType sectionType;
    }

    /// <summary>
    /// Track camera switched on when the player reaches the control point.
    /// </summary>
    public class TrackCameraMetadata : CurvyMetadataBase
    {
        public int cameraIndex;
    }
}
