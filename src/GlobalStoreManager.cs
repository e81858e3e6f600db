using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Platform-neutral store front. It owns the platform store manager (Android), which fills the price lists
/// when the store connects and runs the purchases.
/// </summary>
public static class GlobalStoreManager
{
    /// <summary>SKU to localized price text.</summary>
    public static Dictionary<string, string> storePriceList = new Dictionary<string, string>();
    /// <summary>SKU to price as a number.</summary>
    public static Dictionary<string, float> storePriceOnlyList = new Dictionary<string, float>();

    static AbstractStoreManager storeManager;

    /// <summary>
    /// Connects the store once (StartManager calls it at login); later calls keep the same store.
    /// </summary>
    public static void Init()
    {
        if (storeManager == null)
        {
            Debug.Log("[GLOBAL STORE MANAGER] Connecting the store.");
            storeManager = new AndroidStoreManager();
        }
    }

    public static void Purchase(string sku, Action onSuccess)
    {
        Init();
        storeManager.Purchase(sku, onSuccess);
    }
}
