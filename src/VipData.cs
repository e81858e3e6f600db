/*
 * Holds a player's VIP level and VIP experience points.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

public class VipData
{
    public int VipLevel;
    public int VipXP;

    public VipData()
    {
    }
}
