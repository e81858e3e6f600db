/*
 * Holds static lootbox definitions alongside list helpers that check the unlock state of player
 * lootboxes.
 */
using System.Collections.Generic;
using UnityEngine;
using AssetBundles;

[System.Serializable]
public class LootboxData
{
    public string id;
    public string displayName;
    public string sprite;
    /// <summary>
    /// Looks the sprite up in the shop sprite bundle by the sprite string on every read; nothing is
    /// cached.
    /// </summary>
    public Sprite BoxSprite { get { return AssetBundleManager.GetAsset<Sprite>(AssetBundleManager.BundleShopSprite, sprite); } }

    public string crateName;

    public int timeOpen;

    public CurrencyType costType;
    public int costFixed;

    public int timeStep;
    public int costStep;

    /// <summary>
    /// A static table shared by all instances; it stays null until something assigns it.
    /// </summary>
    public static Dictionary<string, LootboxData> objectList;
}

public static class LootboxListExtension
{
    /// <summary>
    /// True when any lootbox in the list has Unlocking status.
    /// </summary>
    public static bool Unlocking(this List<Lootbox> list) {
        return (list.UnlockingItem() != null);
    }

    /// <summary>
    /// Returns the first Unlocking lootbox by list order, or null when there is none.
    /// </summary>
    public static Lootbox UnlockingItem(this List<Lootbox> list) {
        for(int i = 0; i < list.Count; i++) {
            if(list[i].status == LootboxStatus.Unlocking) { return list[i]; }
        }
        return null;
    }

    /// <summary>
    /// Counts every lootbox whose status is not Unavailable; an empty list gives 0.
    /// </summary>
    public static int CountValids(this List<Lootbox> list) {
        int count = 0;
        for(int i = 0; i < list.Count; i++) {
            if(list[i].status != LootboxStatus.Unavailable) { count++; }
        }
        return count;
    }
}
