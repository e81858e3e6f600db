/*
 * Pairs an upgrade card's item id with its inventory instance id.
 */
using UnityEngine;

public class UpgradeCards
{
    public string id;
    public string instanceItemId;

    public UpgradeCards()
    {
    }
}
