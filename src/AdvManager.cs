using System;
using UnityEngine;
using GoogleMobileAds.Api;
using SA.Facebook;

/// <summary>
/// Rewarded video and interstitial ads (Google Mobile Ads) with the AdMob ids of KeyMaster. Callers ask for
/// the next video with RewardedVideo and the next interstitial with RequestInterstitial after each show.
/// Lives on the persistent managers object.
/// </summary>
public class AdvManager : MonoBehaviour
{
    public static AdvManager Instance;

    RewardedAd rewardedAd;
    InterstitialAd interstitial;

    Action onWatched;
    Action onNotWatched;
    bool rewardEarned;

    Action onInterstitialOk;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Loads the first video and interstitial; later calls keep the ads already requested.
    /// </summary>
    public void Init()
    {
        if (rewardedAd == null)
        {
            Debug.Log("[ADV MANAGER] Init, app " + KeyMaster.getAdmob);
            RewardedVideo();
        }
        if (interstitial == null)
        {
            RequestInterstitial();
        }
    }

    public bool GetVideoLoaded()
    {
        return rewardedAd != null && rewardedAd.IsLoaded();
    }

    /// <summary>
    /// Shows the rewarded video: watched runs when the reward was earned, notWatched when the video was
    /// closed early or none was loaded.
    /// </summary>
    public void ShowADV(Action watched, Action notWatched)
    {
        if (!GetVideoLoaded())
        {
            Debug.Log("[ADV MANAGER] No video loaded.");
            if (notWatched != null)
            {
                notWatched();
            }
            return;
        }

        onWatched = watched;
        onNotWatched = notWatched;
        rewardEarned = false;
        rewardedAd.Show();
    }

    /// <summary>
    /// Requests the next rewarded video.
    /// </summary>
    public void RewardedVideo()
    {
        rewardedAd = new RewardedAd(KeyMaster.getAdmobRewardVideo);
        rewardedAd.OnAdLoaded += (sender, args) => Debug.Log("[ADV MANAGER] Video loaded.");
        rewardedAd.OnAdFailedToLoad += (sender, args) => Debug.Log("[ADV MANAGER] Video failed to load: " + args.Message);
        rewardedAd.OnUserEarnedReward += (sender, args) => rewardEarned = true;
        rewardedAd.OnAdClosed += OnVideoClosed;
        rewardedAd.LoadAd(new AdRequest.Builder().Build());
    }

    void OnVideoClosed(object sender, EventArgs args)
    {
        Action callback = rewardEarned ? onWatched : onNotWatched;
        Debug.Log("[ADV MANAGER] Video closed, rewarded: " + rewardEarned);
        onWatched = null;
        onNotWatched = null;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Shows the interstitial: ok runs when it is closed, error at once when none is loaded.
    /// </summary>
    public void showInterstitial(Action ok, Action error)
    {
        if (interstitial == null || !interstitial.IsLoaded())
        {
            Debug.Log("[ADV MANAGER] No interstitial loaded.");
            if (error != null)
            {
                error();
            }
            return;
        }

        onInterstitialOk = ok;
        interstitial.Show();
    }

    /// <summary>
    /// Requests the next interstitial.
    /// </summary>
    public void RequestInterstitial()
    {
        if (interstitial != null)
        {
            interstitial.Destroy();
        }
        interstitial = new InterstitialAd(KeyMaster.getAdmobInterstitial);
        interstitial.OnAdFailedToLoad += (sender, args) => Debug.Log("[ADV MANAGER] Interstitial failed to load: " + args.Message);
        interstitial.OnAdClosed += (sender, args) =>
        {
            Action callback = onInterstitialOk;
            onInterstitialOk = null;
            if (callback != null)
            {
                callback();
            }
        };
        interstitial.LoadAd(new AdRequest.Builder().Build());
    }

    /// <summary>
    /// The Facebook user, for the ads' user information.
    /// </summary>
    public void SetUserInformation(SA_FB_User user)
    {
        Debug.Log("[ADV MANAGER] User information: " + (user != null ? user.Name : "none"));
    }
}
