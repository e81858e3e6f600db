using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Clones prefab under parent with the given local position and rotation (scale 1 with oneScale).
    /// </summary>
    public static GameObject InstantiateAsChild(this Transform parent, GameObject prefab, Vector3 localPos = default(Vector3), Quaternion localRot = default(Quaternion), bool oneScale = false)
    {
        return UtilClass.InstantiateAsChild(prefab, parent, localPos, localRot, oneScale);
    }

    /// <summary>
    /// Destroys the children from startIndex on; the ones before it are kept.
    /// </summary>
    public static void DestroyChilds(this Transform t, int startIndex = 0)
    {
        for (int i = t.childCount - 1; i >= startIndex; i--)
        {
            Object.Destroy(t.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Components of type T on t and all its children, inactive ones included.
    /// </summary>
    public static T[] GetComponentsInALLChildren<T>(this Transform t) where T : Object
    {
        return t.GetComponentsInChildren<T>(true);
    }
}
