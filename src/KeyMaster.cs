/*
 * Keeps service IDs and keys in public static fields, with a test and a production value for each.
 * The shared TEST flag picks which value each getter returns. TEST starts false, so the getters
 * give production values until something sets it.
 */
using UnityEngine;

public static class KeyMaster {

    /// <summary>
    /// The one switch read by every getter here.
    /// </summary>
    public static bool TEST;

    #region Play Fab
    [Header("Test")]
    public static string PlayfabIDTest = "YOUR_PLAYFAB_TITLE_ID_TEST";
    [Header("Production")]
    public static string PlayfabID = "YOUR_PLAYFAB_TITLE_ID";

    /// <summary>
    /// Title ID for the test or production PlayFab title.
    /// </summary>
    public static string getPlayFabID
    {
        get {
            return TEST ? PlayfabIDTest : PlayfabID;
        }
    }
    #endregion

    #region Facebook
    public static string FacebookIDTest = "YOUR_FACEBOOK_APP_ID_TEST";
    public static string FacebookID = "YOUR_FACEBOOK_APP_ID";

    public static string getFacebookID
    {
        get
        {
            return TEST ? FacebookIDTest : FacebookID;
        }
    }
    #endregion

    #region Game Analitycs
    public static string GameAnalitycsGameKeyTest = "YOUR_GAMEANALYTICS_GAME_KEY_TEST";
    public static string GameAnalitycsSecretKeyTest = "YOUR_GAMEANALYTICS_SECRET_KEY_TEST";
    public static string GameAnalitycsGameKey = "YOUR_GAMEANALYTICS_GAME_KEY";
    public static string GameAnalitycsSecretKey = "YOUR_GAMEANALYTICS_SECRET_KEY";

    /// <summary>
    /// The game key and the secret key below switch together on TEST, so the pair always comes from
    /// the same environment.
    /// </summary>
    public static string getAnalitycsGameKey
    {
        get
        {
            return TEST ? GameAnalitycsGameKeyTest : GameAnalitycsGameKey;
        }
    }

    public static string getAnalitycsSecretKey
    {
        get
        {
            return TEST ? GameAnalitycsSecretKeyTest : GameAnalitycsSecretKey;
        }
    }
    #endregion

    #region AdMob
    public static string AdMobIosIDTest = "YOUR_ADMOB_IOS_APP_ID_TEST";
    public static string AdMobIosRewardedVideoTest = "YOUR_ADMOB_IOS_REWARDED_UNIT_ID_TEST";
    public static string AdMobIosInterstitialTest = "YOUR_ADMOB_IOS_INTERSTITIAL_UNIT_ID_TEST";

    public static string AdMobAndIDTest = "YOUR_ADMOB_ANDROID_APP_ID_TEST";
    public static string AdMobAndRewardedVideoTest = "YOUR_ADMOB_ANDROID_REWARDED_UNIT_ID_TEST";
    public static string AdMobAndInterstitialTest = "YOUR_ADMOB_ANDROID_INTERSTITIAL_UNIT_ID_TEST";

    public static string AdMobIosID = "YOUR_ADMOB_IOS_APP_ID";
    public static string AdMobIosRewardedVideo = "YOUR_ADMOB_IOS_REWARDED_UNIT_ID";
    public static string AdMobIosInterstitial = "YOUR_ADMOB_IOS_INTERSTITIAL_UNIT_ID";

    public static string AdMobAndID = "YOUR_ADMOB_ANDROID_APP_ID";
    public static string AdMobAndRewardedVideo = "YOUR_ADMOB_ANDROID_REWARDED_UNIT_ID";
    public static string AdMobAndInterstitial = "YOUR_ADMOB_ANDROID_INTERSTITIAL_UNIT_ID";

    /// <summary>
    /// Returns only the Android app ID. The iOS fields above are not read by any getter here, so
    /// code running on iOS must read them directly.
    /// </summary>
    public static string getAdmob
    {
        get
        {
            return TEST ? AdMobAndIDTest : AdMobAndID;
        }
    }

    /// <summary>
    /// Android rewarded unit ID for the current environment.
    /// </summary>
    public static string getAdmobRewardVideo
    {
        get
        {
            return TEST ? AdMobAndRewardedVideoTest : AdMobAndRewardedVideo;
        }
    }

    /// <summary>
    /// Android interstitial unit ID for the current environment.
    /// </summary>
    public static string getAdmobInterstitial
    {
        get
        {
            return TEST ? AdMobAndInterstitialTest : AdMobAndInterstitial;
        }
    }
    #endregion

    #region Asset Bundle

    public static string AssetBundleBucketTest = "YOUR_ASSET_BUNDLE_BUCKET_TEST";
    public static string AssetBundleBucket = "YOUR_ASSET_BUNDLE_BUCKET";

    public static string AssetBundleApiUNITY = "YOUR_GOOGLE_API_KEY_UNITY";
    public static string AssetBundleApiIOS = "YOUR_GOOGLE_API_KEY_IOS";
    public static string AssetBundleApiANDROID = "YOUR_GOOGLE_API_KEY_ANDROID";
    public static string AssetBundleApiKeyTest = "YOUR_GOOGLE_API_KEY_TEST";
    public static string AndroidAd = string.Empty;

    /// <summary>
    /// Bucket name for the current environment.
    /// </summary>
    public static string getAssetBundleBucket
    {
        get
        {
            return TEST ? AssetBundleBucketTest : AssetBundleBucket;
        }
    }

    /// <summary>
    /// In production this returns the Android key, never the UNITY or IOS key. In test it returns
    /// the single shared test key.
    /// </summary>
    public static string getAssetBundleApiKey
    {
        get
        {
            return TEST ? AssetBundleApiKeyTest : AssetBundleApiANDROID;
        }
    }
    #endregion
}
