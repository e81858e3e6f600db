using UnityEngine;

/// <summary>
/// Instance is set in Start, not Awake. CameraMoveWaypoint reads this transform every frame.
/// </summary>
public class BikePoss : MonoBehaviour {

    public static BikePoss Instance;
	// Use this for initialization
	void Start () {
        Instance = this;
	}
	
}
