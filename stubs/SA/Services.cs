// Stand-in for Stan's Assets Ultimate Mobile game services and sharing (SA.CrossPlatform.GameServices,
// SA.CrossPlatform.Social) and the Stan's Assets Firebase wrapper (SA.FirebaseWrapper): sign-in succeeds, the rest logs.
using System;
using SA.Foundation.Templates;
using UnityEngine;

namespace SA.CrossPlatform.GameServices
{
    public static class UM_GameService
    {
        public static class SignInClient
        {
            public static void SingIn(Action<SA_Result> callback)
            {
                Debug.Log("[UM_GameService] Signed in");
                EngineHost.Post(() => callback(new SA_Result()));
            }
        }

        public static class AchievementsClient
        {
            public static void Unlock(string achievementId, Action<SA_Result> callback)
            {
                Debug.Log("[UM_GameService] Achievement unlocked: " + achievementId);
                EngineHost.Post(() => callback(new SA_Result()));
            }

            public static void ShowUI()
            {
                Debug.Log("[UM_GameService] Achievements UI shown");
            }
        }
    }
}

namespace SA.CrossPlatform.Social
{
    public class UM_ShareDialogBuilder
    {
        internal string text;
        internal int images;
        public void SetText(string text) { this.text = text; }
        public void AddImage(Texture2D image) { images++; }
    }

    public static class UM_SocialService
    {
        public static class SharingClient
        {
            public static void ShareToFacebook(UM_ShareDialogBuilder builder, Action<SA_Result> callback)
            {
                Debug.Log("[UM_SocialService] Shared to Facebook: '" + builder.text + "' with " + builder.images + " image(s)");
                EngineHost.Post(() => { if (callback != null) callback(new SA_Result()); });
            }
        }
    }
}

namespace SA.FirebaseWrapper
{
    public class FirebaseWrapper
    {
        public static readonly FirebaseWrapper Instance = new FirebaseWrapper();
        public readonly AnalyticsClient Analytics = new AnalyticsClient();

        public class AnalyticsClient
        {
            public void LogEvent(string eventName)
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName);
            }

            public void LogEvent(string eventName, params Firebase.Analytics.Parameter[] parameters)
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, parameters);
            }

            public void LogEvent(string eventName, string parameterName, long parameterValue)
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, new Firebase.Analytics.Parameter(parameterName, parameterValue));
            }
        }
    }
}
