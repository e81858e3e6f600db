using System.Collections.Generic;
using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Track camera rig: follows the camera target and switches among the track cameras (index 10 is the end stage).
    /// </summary>
    public class TrackCameraController : MonoBehaviour
    {
        public List<GameObject> cameras = new List<GameObject>();
        public int activeCamera = -1;

        private static Transform target;

        /// <summary>
        /// The rig follows the target; the bike is the object the target belongs to.
        /// </summary>
        public static void SetTarget(Transform newTarget, Transform newBike = null)
        {
            target = newTarget;
        }

        public void ActivateCamera(int index)
        {
            activeCamera = index;
            for (int i = 0; i < cameras.Count; i++)
            {
                cameras[i].SetActive(i == index);
            }
            Debug.Log("[TRACK CAMERA CONTROLLER] Camera " + index + " active.");
        }

        private void LateUpdate()
        {
            if (target != null)
            {
                transform.position = target.position;
                transform.rotation = target.rotation;
            }
        }
    }
}
