/*
 * Spawns coin effects and tells each coin where to fly. Coin prefabs come from coins and fallback
 * targets from coinTargets, and both arrays are indexed by the integer value of CurrencyType.
 * SetCoinTarget stores per-currency overrides in static fields, and these take priority over the
 * array. Every static entry point goes through singleton, which is set in Awake, so none of them
 * may run before a FxManager has woken.
 */
using System;
using UnityEngine;

public class FxManager : MonoBehaviour
{
    static FxManager singleton;
    public static FxManager Singleton => singleton;

    static Transform coinC1Target;
    static Transform coinC2Target;
    static Transform coinC3Target;
    static Transform coinENTarget;
    /// <summary>
    /// Unity's null check also treats a destroyed object as null, so once an override's object is
    /// gone the getter falls back to the inspector array.
    /// </summary>
    public static Transform CoinC1Target => coinC1Target == null ? singleton.coinTargets[(int)CurrencyType.C1] : coinC1Target;
    public static Transform CoinC2Target => coinC2Target == null ? singleton.coinTargets[(int)CurrencyType.C2] : coinC2Target;
    public static Transform CoinC3Target => coinC3Target == null ? singleton.coinTargets[(int)CurrencyType.C3] : coinC3Target;
    public static Transform CoinENTarget => coinENTarget == null ? singleton.coinTargets[(int)CurrencyType.EN] : coinENTarget;

    public GameObject[] coins;
    public Transform[] coinTargets;

    private void Awake()
    {
        singleton = this;
    }
    public static void SetCoinTarget(CurrencyType type, GameObject target)
    {
        SetCoinTarget(type, target.transform);
    }
    public static void SetCoinTarget(CurrencyType type, Transform target)
    {
        switch (type)
        {
            case CurrencyType.C1:
                coinC1Target = target;
                break;
            case CurrencyType.C2:
                coinC2Target = target;
                break;
            case CurrencyType.C3:
                coinC3Target = target;
                break;
            case CurrencyType.EN:
                coinENTarget = target;
                break;
            default:
                break;
        }
    }
    public static Transform GetCoinTarget(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.C1:
                return CoinC1Target;
            case CurrencyType.C2:
                return CoinC2Target;
            case CurrencyType.C3:
                return CoinC3Target;
            case CurrencyType.EN:
                return CoinENTarget;
        }
        // Any CurrencyType value not handled above resolves to the C1 target.
        return CoinC1Target;
    }

    public static void DropCoins(CurrencyType type, int coinN, Vector3 pos, Vector3 randomOffset = new Vector3())
    {
        singleton._DropCoins(coinN, (int)type, pos, randomOffset);
    }
    public static void DropCoinsC1(int coinN)
    {
        singleton._DropCoinsRandom(coinN, (int)CurrencyType.C1);
    }
    public static void DropCoinsC2(int coinN)
    {
        singleton._DropCoinsRandom(coinN, (int)CurrencyType.C2);
    }
    public static void DropCoinsC3(int coinN)
    {
        singleton._DropCoinsRandom(coinN, (int)CurrencyType.C3);
    }
    public static void DropCoinsEN(int coinN)
    {
        singleton._DropCoinsRandom(coinN, (int)CurrencyType.EN);
    }

    void _DropCoinsRandom(int coinN, int index)
    {
        // The position passed here is the manager's own, so coins scatter around it by up to half
        // the screen minus 100 on each axis. For example, a 1920x1080 screen gives an offset bound
        // of (860, 440, 0).
        _DropCoins(coinN, index, transform.position, new Vector3(Screen.width / 2f - 100, Screen.height / 2f - 100, 0));
    }
    void _DropCoins(int coinN, int index, Vector3 pos, Vector3 offsetMax)
    {
        if (coinTargets == null) return;

        for (int i = 0; i < coinN; i++)
        {
            var coin = Instantiate(coins[index], Vector3.zero, Quaternion.identity, transform);
            // pos is a world position turned into an offset from the manager. With the default
            // zero randomOffset, every coin lands on the same spot. Each coin's own Start then
            // runs its flight.
            coin.transform.localPosition = (pos - transform.position).RandomOffset(offsetMax);
        }
    }

    Quaternion RandomRot()
    {
        return Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f)));
    }
}
