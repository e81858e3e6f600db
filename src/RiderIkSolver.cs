using UnityEngine;

/// <summary>
/// Hand IK of the rider: the hands follow their targets on the handlebar (null releases the hand).
/// </summary>
public class RiderIkSolver : MonoBehaviour
{
    private Transform targetHandR;
    private Transform targetHandL;

    public void SetTargetHandR(Transform target)
    {
        targetHandR = target;
    }

    public void SetTargetHandL(Transform target)
    {
        targetHandL = target;
    }
}
