/*
 * Pairs an owned bike's catalog item id with its inventory instance id.
 */
using UnityEngine;

public class POwnedBikes
{
    public string id;
    public string instanceItemId;

    public POwnedBikes()
    {
    }
}
