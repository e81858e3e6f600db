// Stand-in for Stan's Assets Facebook (SA.Facebook): signs in the one local user of the Player's settings, keeps the
// session in persistentDataPath/facebook-session.json, and has MiniJSON's Json.Deserialize.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SA.Foundation.Templates;
using UnityEngine;

namespace SA.Facebook
{
    public enum SA_FB_ProfileImageSize { large, Normal, Album }

    public class SA_FB_User
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Email { get; private set; }

        public SA_FB_User(string id, string name, string email = "") { Id = id; Name = name; Email = email; }

        // No network: there is no picture address, and the picture is a blank texture.
        public void GetProfileURL(SA_FB_ProfileImageSize size, Action<string> callback)
        {
            EngineHost.Post(() => callback(new Uri(System.IO.Path.Combine(EngineHost.DataPath, "facebook-avatar.png")).AbsoluteUri));
        }

        public void GetProfileImage(SA_FB_ProfileImageSize size, Action<Texture2D> callback)
        {
            EngineHost.Post(() => callback(new Texture2D(50, 50)));
        }
    }

    public class SA_FB_Result : SA_Result
    {
        public SA_FB_Result() { }
        public SA_FB_Result(SA_Error error) : base(error) { }
    }

    public class SA_FB_LoginResult : SA_FB_Result
    {
        public string UserId { get; private set; }
        public global::Facebook.Unity.AccessToken AccessToken { get; private set; }
        public SA_FB_LoginResult(SA_Error error) : base(error) { }
        public SA_FB_LoginResult(string userId, string token) { UserId = userId; AccessToken = new global::Facebook.Unity.AccessToken(token); }
    }

    public class SA_FB_GetUserResult : SA_FB_Result
    {
        public SA_FB_User User { get; private set; }
        public string RawResult { get; private set; }
        public SA_FB_GetUserResult(SA_Error error) : base(error) { }
        public SA_FB_GetUserResult(SA_FB_User user, string rawResult) { User = user; RawResult = rawResult; }
    }

    public class SA_FB_GraphFriendsListResult : SA_FB_Result
    {
        public List<SA_FB_User> Users { get; private set; }
        public SA_FB_GraphFriendsListResult(SA_Error error) : base(error) { Users = new List<SA_FB_User>(); }
        public SA_FB_GraphFriendsListResult(List<SA_FB_User> users) { Users = users; }
    }

    public static class SA_FB
    {
        /// <summary>Test/Player hook: the next Login answers IsFailed with Error "cancelled".</summary>
        public static bool CancelNextLogin;
        /// <summary>The local user's friends: settings "friends" ([{"id", "name"}], Player/settings.json).</summary>
        public static List<SA_FB_User> Friends()
        {
            return JArray.Parse(Setting("friends", "[]")).Select(f => new SA_FB_User((string)f["id"], (string)f["name"])).ToList();
        }

        static int generation = -1;
        static bool initialized, loggedIn;
        static SA_FB_User user;

        static void Sync()
        {
            if (generation == EngineHost.Generation) return;
            generation = EngineHost.Generation;
            initialized = loggedIn = false;
            user = null;
        }

        public static bool IsInitialized { get { Sync(); return initialized; } }
        public static bool IsLoggedIn { get { Sync(); return loggedIn; } }
        public static SA_FB_User CurrentUser { get { Sync(); return user; } }

        static string SessionFile
        {
            get { return string.IsNullOrEmpty(Application.persistentDataPath) ? null : Path.Combine(Application.persistentDataPath, "facebook-session.json"); }
        }

        static string Setting(string key, string fallback)
        {
            string value;
            return EngineHost.Settings != null && EngineHost.Settings.TryGetValue(key, out value) && !string.IsNullOrEmpty(value) ? value : fallback;
        }

        // The access token is "fbtoken-" + the user id; the server stand-in is told whose it is.
        static string Token(SA_FB_User u)
        {
            string token = "fbtoken-" + u.Id;
            PlayFab.PlayFabServer.FacebookTokens[token] = u.Id;
            return token;
        }

        public static void Init(Action onInit, Action<bool> onHideUnity)
        {
            Sync();
            EngineHost.Post(() =>
            {
                initialized = true;
                string file = SessionFile;
                if (file != null && File.Exists(file))
                {
                    JObject session = JObject.Parse(File.ReadAllText(file));
                    user = new SA_FB_User((string)session["id"], (string)session["name"]);
                    loggedIn = true;
                    Token(user);
                }
                Debug.Log("[SA_FB] Initialized, logged in: " + loggedIn);
                if (onInit != null) onInit();
            });
        }

        /// <summary>
        /// No login dialog: unless CancelNextLogin is set, the settings user signs in at once and
        /// is saved to the session file, unlike Facebook, where the user may cancel or the login
        /// may fail.
        /// </summary>
        public static void Login(Action<SA_FB_LoginResult> callback)
        {
            Sync();
            EngineHost.Post(() =>
            {
                SA_FB_LoginResult result;
                if (CancelNextLogin)
                {
                    CancelNextLogin = false;
                    result = new SA_FB_LoginResult(new SA_Error("cancelled"));
                }
                else
                {
                    user = new SA_FB_User(Setting("localUserId", "local-user"), Setting("localUserName", "Player"));
                    loggedIn = true;
                    string file = SessionFile;
                    if (file != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllText(file, new JObject { ["id"] = user.Id, ["name"] = user.Name }.ToString());
                    }
                    result = new SA_FB_LoginResult(user.Id, Token(user));
                }
                Debug.Log("[SA_FB] Login: " + result);
                if (callback != null) callback(result);
            });
        }

        public static void LogOut()
        {
            Sync();
            loggedIn = false;
            user = null;
            string file = SessionFile;
            if (file != null && File.Exists(file)) File.Delete(file);
            Debug.Log("[SA_FB] Logged out");
        }

        public static void GetLoggedInUserInfo(Action<SA_FB_GetUserResult> callback)
        {
            Sync();
            EngineHost.Post(() =>
            {
                if (!loggedIn) { callback(new SA_FB_GetUserResult(new SA_Error("not logged in"))); return; }
                string raw = new JObject { ["id"] = user.Id, ["name"] = user.Name, ["email"] = user.Email }.ToString(Formatting.None);
                callback(new SA_FB_GetUserResult(user, raw));
            });
        }

        public static class GraphAPI
        {
            public static void GetFriends(int limit, Action<SA_FB_GraphFriendsListResult> callback)
            {
                Sync();
                // Friends come from settings, not the Graph API; a limit of zero or less gives an
                // empty list.
                EngineHost.Post(() => callback(loggedIn
                    ? new SA_FB_GraphFriendsListResult(Friends().Take(limit).ToList())
                    : new SA_FB_GraphFriendsListResult(new SA_Error("not logged in"))));
            }
        }
    }

    /// <summary>MiniJSON-style parser: objects -> Dictionary&lt;string,object&gt;, arrays -> List&lt;object&gt;,
    /// integers -> long, other numbers -> double; null when the text is not JSON.</summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                    return ToPlain(JToken.ReadFrom(reader));
            }
            catch (JsonException) { return null; }
        }

        static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JTokenType.Array: return token.Select(ToPlain).ToList();
                case JTokenType.Integer:
                    object v = ((JValue)token).Value;
                    return v is long ? v : Convert.ToDouble(v);
                case JTokenType.Float: return Convert.ToDouble(((JValue)token).Value);
                default: return ((JValue)token).Value;
            }
        }
    }
}
