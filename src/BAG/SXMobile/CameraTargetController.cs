using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Moves its object with the bike that the cameras look at.
    /// </summary>
    public class CameraTargetController : MonoBehaviour
    {
        private static Transform target;

        public static void SetTarget(Transform newTarget)
        {
            target = newTarget;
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
