// Stand-in for the Android runtime-permissions plugin (AndroidPermissionsManager) and the NativeReviewRequest plugin:
// a permission request is granted; a review request is logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidPermissionCallback
{
    internal readonly Action<string> onGranted, onDenied;

    public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback)
    {
        onGranted = onGrantedCallback;
        onDenied = onDeniedCallback;
    }
}

public static class AndroidPermissionsManager
{
    static readonly HashSet<string> granted = new HashSet<string>();
    static int generation = -1;

    static void Sync()
    {
        if (generation == EngineHost.Generation) return;
        generation = EngineHost.Generation;
        granted.Clear();
    }

    public static bool IsPermissionGranted(string permissionName)
    {
        Sync();
        return granted.Contains(permissionName);
    }

    /// <summary>
    /// Every requested permission is granted and onDenied is never called, unlike Android, where
    /// the user can deny a request.
    /// </summary>
    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
    {
        Sync();
        EngineHost.Post(() =>
        {
            foreach (string permission in permissionNames)
            {
                granted.Add(permission);
                Debug.Log("[AndroidPermissionsManager] Granted " + permission);
                if (callback != null && callback.onGranted != null) callback.onGranted(permission);
            }
        });
    }
}

public static class NativeReviewRequest
{
    public static void RequestReview()
    {
        Debug.Log("[NativeReviewRequest] Review requested");
    }
}
