using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mesh and material slots of the rider prefab.
/// </summary>
public class RiderMaterials : MonoBehaviour
{
    public List<MeshFilter> accessories = new List<MeshFilter>();
    public List<Renderer> renderers = new List<Renderer>();
}
