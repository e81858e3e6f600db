/*
 * Builds a track when the scene starts: a start tile at the origin, then one tile for each entry
 * in CoreGameplayData.TilesList, with each entry picking a prefab from Tiles, then an end tile.
 * Each new tile sits at the previous tile's EndPos and is turned about Y to follow it. Every
 * tile's waypoints are numbered with one running counter and collected in CameraWayPoints. The
 * finished list goes to CameraMoveWaypoint once its Instance exists.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class TrackEditor : MonoBehaviour
{
    //Start and End Tiles
    public GameObject StartTile;
    public GameObject EndTile;

    //The List of Tiles
    public List<GameObject> Tiles;

    //List of Camera Waypoints
    public List<GameObject> CameraWayPoints;

    //Parent Transform
    public Transform Parent;

    //MasterIndex for Way Points
    int MasterIndex = 0;
    
    void Start()
    {
        SetStart();
    }

    void Update()
    {
        
    }

    void SetStart()
    {
        GameObject newTile = Instantiate(StartTile, Parent);

        newTile.transform.position = Vector3.zero;

        BuildWayPoints(newTile.GetComponent<TileHandler>().Waypoint);

        SetNextTile(newTile, 0);
    }

    /// <summary>
    /// Calls itself once per list entry, so n entries give n+1 nested calls that end in SetEnd.
    /// </summary>
    void SetNextTile(GameObject PreviusTile, int Index)
    {
        if (Index < CoreGameplayData.TilesList.Count)
        {
            // Each entry must be a valid index into Tiles.
            int tileIndex = CoreGameplayData.TilesList[Index];
            GameObject newTile = Instantiate(Tiles[tileIndex], Parent);
          
            newTile.transform.position = PreviusTile.GetComponent<TileHandler>().EndPos.transform.position;

            Debug.Log(PreviusTile.GetComponent<TileHandler>().EndPos.transform.rotation.z);

            // For example, a previous tile at Y 90 whose EndPos has local Z 90 gives the new tile
            // a Y of 180, while X and Z keep the prefab's values.
            newTile.transform.eulerAngles = new Vector3(newTile.transform.eulerAngles.x, PreviusTile.transform.localEulerAngles.y + PreviusTile.GetComponent<TileHandler>().EndPos.transform.localEulerAngles.z, newTile.transform.eulerAngles.z);

            BuildWayPoints(newTile.GetComponent<TileHandler>().Waypoint);

            Index = Index + 1;
            SetNextTile(newTile, Index);
        }
        else
        {
            SetEnd(PreviusTile);
        }
    }

    void SetEnd(GameObject PreviusTile )
    {
        GameObject newTile = Instantiate(EndTile, Parent);

        // The end tile is placed and turned as the tiles before it.
        newTile.transform.position = PreviusTile.GetComponent<TileHandler>().EndPos.transform.position;
        newTile.transform.eulerAngles = new Vector3(newTile.transform.eulerAngles.x, PreviusTile.transform.localEulerAngles.y + PreviusTile.GetComponent<TileHandler>().EndPos.transform.localEulerAngles.z, newTile.transform.eulerAngles.z);

        BuildWayPoints(newTile.GetComponent<TileHandler>().Waypoint);

        StartCoroutine(SetCameraWaypoint());
    }

    void BuildWayPoints(List<GameObject> CurrentWayPoints)
    {
        for(int i = 0; i < CurrentWayPoints.Count; i++)
        {
            // Waypoints are named 0, 1, 2 and on in build order across all tiles, because
            // MasterIndex is never reset.
            CurrentWayPoints[i].gameObject.name = MasterIndex.ToString();
            CameraWayPoints.Add(CurrentWayPoints[i]);
            MasterIndex ++;
        }
    }

    IEnumerator SetCameraWaypoint()
    {
        // Waits one frame at a time until Instance is set, so it does not depend on which object
        // runs Start first.
        while (CameraMoveWaypoint.Instance == null)
        {
            yield return null;
        }
        CameraMoveWaypoint.Instance.SetWaypointList(CameraWayPoints);
    }
}
