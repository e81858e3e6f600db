/*
 * Spawns each prefab in turn, waiting before each one, at offset times its index: with offset
 * (2,0,0), prefab 3 lands at (6,0,0).
 */
using UnityEngine;
using System.Collections;

public class Instancer : MonoBehaviour {
    public GameObject[] prefabs;
    public Vector3 offset;

    private void Start()
    {
        StartCoroutine("InstantiatePrefabs", 2f);
    }

    private System.Collections.IEnumerator InstantiatePrefabs()
    {
        for (int i = 0; i < prefabs.Length; i++)
        {
            yield return CoroutineOptimization.WaitEndFrame;
            Instantiate(prefabs[i], offset * i, Quaternion.identity);
        }
    }
}
