using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds scene references to a tile's start point, end point and waypoints. It has no behaviour of
/// its own.
/// </summary>
public class TileHandler : MonoBehaviour {
	public GameObject StartPos;
	public GameObject EndPos;

	public List <GameObject> Waypoint;
	
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
