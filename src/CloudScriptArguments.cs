// Parameter objects of ExecuteCloudScriptRequest.FunctionParameter: each public field is one JSON key of the call.

/// <summary>
/// "BuyEnergy": the EnergyShopData id.
/// </summary>
public class jb<T>
{
    public T id;

    public jb(T id) { this.id = id; }
}

/// <summary>
/// "BuyCrate": the crate (drop table) id and how many.
/// </summary>
public class du<T1, T2>
{
    public T1 CratesID;
    public T2 Quantity;

    public du(T1 cratesID, T2 quantity) { CratesID = cratesID; Quantity = quantity; }
}

/// <summary>
/// "BuyRidersCrate": the RiderShopData id.
/// </summary>
public class jf<T>
{
    public T id;

    public jf(T id) { this.id = id; }
}

/// <summary>
/// "RewardVideo": the AdsData id.
/// </summary>
public class RewardVideoArgument<T>
{
    public T id;

    public RewardVideoArgument(T id) { this.id = id; }
}

/// <summary>
/// "CollectAch": the achievement objective id.
/// </summary>
public class CollectAchArgument<T>
{
    public T id;

    public CollectAchArgument(T id) { this.id = id; }
}

/// <summary>
/// "ReadReplayGG": the track id.
/// </summary>
public class CloudScriptArgument<T>
{
    public T trackId;

    public CloudScriptArgument(T trackId) { this.trackId = trackId; }
}
