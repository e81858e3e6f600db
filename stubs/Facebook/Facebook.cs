// Stand-in for the Facebook SDK for Unity (Facebook.Unity, Facebook.Unity.Settings): the few members the game uses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public interface IAppInviteResult { }

    public class AccessToken
    {
        public string TokenString { get; private set; }
        public AccessToken(string tokenString) { TokenString = tokenString; }
    }

    public static class FB
    {
        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
            {
                Debug.Log("[FB] AppInvite " + appLinkUrl);
                // Only logs and calls back; no invite dialog opens.
                EngineHost.Post(() => { if (callback != null) callback(new AppInviteResult()); });
            }
        }

        class AppInviteResult : IAppInviteResult { }
    }
}

namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        public static List<string> AppIds { get; set; }
    }
}
