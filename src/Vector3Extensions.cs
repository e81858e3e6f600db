/*
 * Small helpers that return new vectors built from the input's components.
 */
using System;
using UnityEngine;

public static class Vector3Extensions
{
    public static Vector3 ToVector3(this Vector2 value)
    {
        return new Vector3(value.x, value.y, 0);
    }
    public static Vector3 ToVector3(this Vector2 value, float z)
    {
        return new Vector3(value.x, value.y, z);
    }

    public static Vector3 ReplaceY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 Multiply(this Vector3 v, Vector3 multy)
    {
        // Component-wise product; for example, (1, 2, 3) times (2, 0, 1) gives (2, 0, 3).
        return v.Multiply(multy.x, multy.y, multy.z);
    }
    public static Vector3 Multiply(this Vector3 v, float x, float y, float z)
    {
        return new Vector3(v.x * x, v.y * y, v.z * z);
    }

    public static Vector3 RandomOffset(this Vector3 v, float rangeX, float rangeY, float rangeZ)
    {
        return v.RandomOffset(new Vector3(rangeX, rangeY, rangeZ));
    }
    public static Vector3 RandomOffset(this Vector3 v, Vector3 range)
    {
        // Each axis is shifted independently by a float drawn between -range and +range. A zero
        // component, such as the z of FxManager's offsets, leaves that axis unchanged.
        return v + new Vector3(UnityEngine.Random.Range(-range.x, range.x), UnityEngine.Random.Range(-range.y, range.y), UnityEngine.Random.Range(-range.z, range.z));
    }
}
