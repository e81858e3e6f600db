/*
 * Holds the state of one lootbox instance and its UI item.
 */
using System;
using UnityEngine;

public class Lootbox
{
    public string id;

    public LootboxStatus status;
    public DateTime dateEnd;

    public LootboxItem GUI;

    public int index;
}
