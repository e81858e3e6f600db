using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the camera along a chain of waypoints, driven by the bike's x. Once locked, it only tracks
/// the bike's x.
/// </summary>
public class CameraMoveWaypoint : MonoBehaviour
{
    public float DistanceX = 1;
    public List<GameObject> Camerawaypoint = new List<GameObject>();
    public static CameraMoveWaypoint Instance;

    private int currentNode;
    private int nextNode;
    private float direction = 1;
    private bool cameraLocked;
    private bool cameraReady;

    // Use this for initialization
    void Start()
    {
        Instance = this;

        currentNode = 0;
        nextNode = currentNode + 1;
    }

    // Update is called once per frame
    private void Update()
    {

        // Idle until SetWaypointList supplies a list.
        if (cameraReady == true)
        {
            if (!cameraLocked)
            {

                // Fraction of the current segment covered in x, with the bike shifted back by
                // DistanceX. For example, with nodes at x=0 and x=10, the bike at 6 and DistanceX
                // 1, segmentFraction is 0.5. Consecutive nodes must differ in x.
                float segmentFraction = (BikePoss.Instance.transform.position.x - DistanceX - Camerawaypoint[currentNode].transform.position.x) / (Camerawaypoint[nextNode].transform.position.x - Camerawaypoint[currentNode].transform.position.x);

                // Advances at most one segment per frame. Lerp clamps segmentFraction to 0..1, so
                // any overshoot holds the camera at the node.
                if (segmentFraction >= 1)
                {
                    if (nextNode < Camerawaypoint.Count - 1)
                    {
                        currentNode = nextNode;
                        nextNode++;
                        segmentFraction = (BikePoss.Instance.transform.position.x - DistanceX - Camerawaypoint[currentNode].transform.position.x) / (Camerawaypoint[nextNode].transform.position.x - Camerawaypoint[currentNode].transform.position.x);
                    }
                    // The camera locks once it has passed the last node.
                    else
                    {
                        cameraLocked = true;
                    }

                    Debug.Log(segmentFraction);
                }
                if (!cameraLocked)
                {
                    transform.rotation = Quaternion.Lerp(Camerawaypoint[currentNode].transform.rotation, Camerawaypoint[nextNode].transform.rotation, segmentFraction);
                    transform.position = Vector3.Lerp(Camerawaypoint[currentNode].transform.position, Camerawaypoint[nextNode].transform.position, segmentFraction);
                }
            }
            else
            {
                // Locked mode resets rotation and follows only x. y and z stay where they were.
                transform.rotation = Quaternion.identity;
                transform.position = new Vector3(BikePoss.Instance.transform.position.x, transform.position.y, transform.position.z);
            }
        }

    }

    /// <summary>
    /// Index of the waypoint nearest the camera. On a tie the lower index wins.
    /// </summary>
    private int GetNextNode()
    {
        int nearestIndex = 0;

        for (int i = 0; i < Camerawaypoint.Count; i++)
        {
            if (Vector3.Distance(Camerawaypoint[nearestIndex].transform.position, transform.position) > Vector3.Distance(Camerawaypoint[i].transform.position, transform.position))
            {
                nearestIndex = i;
            }
        }
        return nearestIndex;
    }

    /// <summary>
    /// Does not reset currentNode, nextNode or cameraLocked. The list needs at least two nodes.
    /// </summary>
    public void SetWaypointList(List<GameObject> waypoints)
    {
        Camerawaypoint = waypoints;
        cameraReady = true;
    }

}
