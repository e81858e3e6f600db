using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rider + bike + skin asset set (data/Resources/&lt;BundleRiderData&gt;/RiderData_&lt;id&gt;.json). Prefabs are named by
/// their Resources path; textures and meshes by the names the set holds.
/// </summary>
public class RiderScriptableObject : ScriptableObject
{
    public RiderBikeData bike;
    public string riderPrefabPath;
    public RiderMeshSet riderPartsFbx = new RiderMeshSet();
    public RiderTextureSet bikeTextures = new RiderTextureSet();
    public RiderTextureSet riderTextures = new RiderTextureSet();

    /// <summary>
    /// Loaded from Resources on each read. An empty path gives null without a load, and a path with
    /// no prefab also gives null.
    /// </summary>
    public GameObject riderPrefab { get { return string.IsNullOrEmpty(riderPrefabPath) ? null : Resources.Load<GameObject>(riderPrefabPath); } }
}

[System.Serializable]
public class RiderBikeData
{
    public string name;
    public string prefabPath;
    public RiderTextureSet textures = new RiderTextureSet();

    public GameObject prefab { get { return string.IsNullOrEmpty(prefabPath) ? null : Resources.Load<GameObject>(prefabPath); } }
}

[System.Serializable]
public class RiderTextureSet
{
    public string path = string.Empty;
    public List<string> names = new List<string>();

    public bool HasTexture(string name)
    {
        return names.Contains(name);
    }

    public Texture GetTexture(string name)
    {
        // Only listed names are loaded. The path is joined to the name with no separator, so it
        // must end in "/": for example "Bikes/T/" + "body" gives "Bikes/T/body".
        return HasTexture(name) ? Resources.Load<Texture2D>(path + name) : null;
    }
}

[System.Serializable]
public class RiderMeshSet
{
    public string path = string.Empty;
    public List<string> names = new List<string>();

    public bool HasMesh(string name)
    {
        return names.Contains(name);
    }

    public Mesh GetMesh(string name)
    {
        // Same rule as textures: the name must be in names, and path + name is the Resources path.
        return HasMesh(name) ? Resources.Load<Mesh>(path + name) : null;
    }
}
