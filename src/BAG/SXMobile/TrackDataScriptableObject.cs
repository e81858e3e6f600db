using System.Collections.Generic;
using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Track definition (data/Resources/TracksData/T_xx.json): the sections, each a list of control points.
    /// </summary>
    public class TrackDataScriptableObject : ScriptableObject
    {
        public List<TrackSectionData> sections = new List<TrackSectionData>();

        [System.Serializable]
        public class TrackSectionData
        {
            public List<TrackPointData> points = new List<TrackPointData>();
        }

        [System.Serializable]
        public class TrackPointData
        {
            public float x, y, z;
            /// <summary>
            /// Default for points that set none: no section type, and camera index -1.
            /// </summary>
            public TrackSectionType sectionType = TrackSectionType.None;
            public int cameraIndex = -1;
            public string animationTrigger;
            public bool particles;
        }
    }
}
