// Stand-in for the Google Mobile Ads (AdMob) Unity plugin (GoogleMobileAds.Api): an ad always loads, shows and is
// watched to the end; events come on the next frame.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    /// <summary>What both ad kinds do: load on the next frame, show once loaded, close on the next frame.</summary>
    public abstract class Ad
    {
        readonly string adUnitId;
        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdErrorEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        protected Ad(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request)
        {
            EngineHost.Post(() =>
            {
                loaded = true;
                if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded) { Debug.Log("[GoogleMobileAds] Ad not loaded: " + adUnitId); return; }
            loaded = false;
            Debug.Log("[GoogleMobileAds] " + GetType().Name + " shown: " + adUnitId);
            EngineHost.Post(() =>
            {
                Watched();
                if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
            });
        }

        protected virtual void Watched() { }

        public void Destroy() { loaded = false; }
    }

    public class RewardedAd : Ad
    {
        public event EventHandler<Reward> OnUserEarnedReward;

        public RewardedAd(string adUnitId) : base(adUnitId) { }

        protected override void Watched()
        {
            if (OnUserEarnedReward != null) OnUserEarnedReward(this, new Reward { Type = "reward", Amount = 1 });
        }
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) : base(adUnitId) { }
    }
}
