/*
 * Lets a GameObject call the Transform overload of GetComponentsInALLChildren by forwarding its
 * own transform.
 */
using System;
using UnityEngine;

public static class GameObjectExtensions
{
    public static T[] GetComponentsInALLChildren<T>(this GameObject parent) where T : UnityEngine.Object
    {
        return parent.transform.GetComponentsInALLChildren<T>();
    }
}
