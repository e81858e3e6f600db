// Stands in for the PlayFab server and SDK: PlayFabSettings, PlayFabError and PlayFabClientAPI, answered by the in-process PlayFabServer on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public enum PlayFabErrorCode
    {
        Unknown = 1, Success = 0, InvalidParams = 1000, AccountNotFound = 1001, InvalidReceipt = 1018,
        InsufficientFunds = 1059, LinkedAccountAlreadyClaimed = 1012, InvalidVirtualCurrency = 1088,
        ItemNotFound = 1047, NotAuthenticated = 1074, StatisticNotFound = 1129, ServiceUnavailable = 1123
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public object CustomData;

        public override string ToString() { return GenerateErrorReport(); }

        public string GenerateErrorReport()
        {
            string report = ApiEndpoint + ": " + ErrorMessage;
            if (ErrorDetails != null)
            {
                foreach (var d in ErrorDetails) report += "\n" + d.Key + ": " + string.Join(", ", d.Value);
            }
            return report;
        }
    }

    public static class PlayFabClientAPI
    {
        /// <summary>Runs the call on the next frame: the server works first, then the one callback is invoked.</summary>
        static void Call<TResult>(string api, Action<TResult> onSuccess, Action<PlayFabError> onError, object customData, bool needsLogin, Func<TResult> work)
        {
            UnityEngine.EngineHost.Post(() =>
            {
                TResult result = default(TResult);
                PlayFabError error = null;
                try
                {
                    PlayFabServer.Ensure();
                    if (needsLogin && PlayFabServer.CurrentPlayFabId == null)
                        throw new PlayFabServer.Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method", 401);
                    result = work();
                }
                catch (PlayFabServer.Fail f)
                {
                    error = new PlayFabError { ApiEndpoint = "/Client/" + api, HttpCode = f.HttpCode, HttpStatus = f.HttpCode == 401 ? "Unauthorized" : "BadRequest", Error = f.Code, ErrorMessage = f.Message, CustomData = customData };
                }
                finally
                {
                    PlayFabServer.SaveIfChanged();
                }
                if (error != null) { if (onError != null) onError(error); }
                else if (onSuccess != null) onSuccess(result);
            });
        }

        static JObject Me { get { return PlayFabServer.Account(PlayFabServer.CurrentPlayFabId); } }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("LoginWithCustomID", resultCallback, errorCallback, customData, false, () =>
            {
                if (string.IsNullOrEmpty(request.CustomId)) throw new PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "CustomId is required");
                var acc = PlayFabServer.FindAccount("customId", request.CustomId);
                bool created = false;
                if (acc == null)
                {
                    if (request.CreateAccount != true) throw new PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                    acc = PlayFabServer.Account(PlayFabServer.CreateAccount(request.CustomId));
                    created = true;
                }
                PlayFabServer.CurrentPlayFabId = (string)acc["id"];
                return new LoginResult { PlayFabId = (string)acc["id"], NewlyCreated = created, SessionTicket = acc["id"] + "-session", LastLoginTime = DateTime.UtcNow };
            });
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("LoginWithFacebook", resultCallback, errorCallback, customData, false, () =>
            {
                string fbUser = PlayFabServer.FacebookUserOf(request.AccessToken);
                var acc = PlayFabServer.FindAccount("fbUser", fbUser);
                bool created = false;
                if (acc == null)
                {
                    if (request.CreateAccount != true) throw new PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                    acc = PlayFabServer.Account(PlayFabServer.CreateAccount(null));
                    acc["fbUser"] = fbUser;
                    created = true;
                }
                PlayFabServer.CurrentPlayFabId = (string)acc["id"];
                return new LoginResult { PlayFabId = (string)acc["id"], NewlyCreated = created, SessionTicket = acc["id"] + "-session", LastLoginTime = DateTime.UtcNow };
            });
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("LinkFacebookAccount", resultCallback, errorCallback, customData, true, () =>
            {
                string fbUser = PlayFabServer.FacebookUserOf(request.AccessToken);
                var other = PlayFabServer.FindAccount("fbUser", fbUser);
                if (other != null && other != Me)
                {
                    if (request.ForceLink != true) throw new PlayFabServer.Fail(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Linked account already claimed by another player");
                    other.Remove("fbUser");
                }
                Me["fbUser"] = fbUser;
                PlayFabServer.Changed();
                return new LinkFacebookAccountResult();
            });
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("UnlinkFacebookAccount", resultCallback, errorCallback, customData, true, () =>
            {
                if (Me["fbUser"] == null) throw new PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "No Facebook account is linked");
                Me.Remove("fbUser");
                PlayFabServer.Changed();
                return new UnlinkFacebookAccountResult();
            });
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetTitleData", resultCallback, errorCallback, customData, true, () =>
            {
                var data = new Dictionary<string, string>();
                foreach (var key in request.Keys ?? PlayFabServer.TitleDataKeys())
                {
                    string v = PlayFabServer.TitleDataString(key);
                    if (v != null) data[key] = v;
                }
                return new GetTitleDataResult { Data = data };
            });
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetCatalogItems", resultCallback, errorCallback, customData, true, () =>
            {
                var list = new List<CatalogItem>();
                foreach (JObject item in PlayFabServer.Catalog(request.CatalogVersion))
                {
                    var copy = (JObject)item.DeepClone();
                    copy.Remove("CustomData");
                    var ci = copy.ToObject<CatalogItem>();
                    var cd = item["CustomData"];
                    ci.CustomData = cd == null || cd.Type == JTokenType.Null ? null : cd.Type == JTokenType.String ? (string)cd : cd.ToString(Newtonsoft.Json.Formatting.None);
                    if (ci.CatalogVersion == null) ci.CatalogVersion = request.CatalogVersion;
                    list.Add(ci);
                }
                return new GetCatalogItemsResult { Catalog = list };
            });
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetUserData", resultCallback, errorCallback, customData, true, () =>
            {
                var acc = string.IsNullOrEmpty(request.PlayFabId) ? Me : PlayFabServer.Account(request.PlayFabId);
                if (acc == null) throw new PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "Account not found");
                var data = new Dictionary<string, UserDataRecord>();
                foreach (var p in (JObject)acc["data"])
                {
                    if (request.Keys == null || request.Keys.Contains(p.Key))
                        data[p.Key] = new UserDataRecord { Value = (string)p.Value["Value"], LastUpdated = (DateTime)p.Value["LastUpdated"] };
                }
                return new GetUserDataResult { Data = data };
            });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("UpdateUserData", resultCallback, errorCallback, customData, true, () =>
            {
                if (request.Data != null)
                    foreach (var p in request.Data) PlayFabServer.SetData(Me, p.Key, p.Value);
                if (request.KeysToRemove != null)
                    foreach (var k in request.KeysToRemove) PlayFabServer.SetData(Me, k, null);
                return new UpdateUserDataResult();
            });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("UpdatePlayerStatistics", resultCallback, errorCallback, customData, true, () =>
            {
                if (request.Statistics == null) throw new PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "Statistics is required");
                foreach (var s in request.Statistics) PlayFabServer.SetStat(Me, s.StatisticName, s.Value);
                return new UpdatePlayerStatisticsResult();
            });
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetPlayerStatistics", resultCallback, errorCallback, customData, true, () =>
            {
                var list = new List<StatisticValue>();
                foreach (var p in (JObject)Me["stats"])
                {
                    if (request.StatisticNames == null || request.StatisticNames.Contains(p.Key))
                        list.Add(new StatisticValue { StatisticName = p.Key, Value = (int)p.Value, Version = PlayFabServer.StatVersion(p.Key) });
                }
                return new GetPlayerStatisticsResult { Statistics = list };
            });
        }

        public static void GetPlayerStatisticVersions(GetPlayerStatisticVersionsRequest request, Action<GetPlayerStatisticVersionsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetPlayerStatisticVersions", resultCallback, errorCallback, customData, true, () =>
            {
                var list = new List<PlayerStatisticVersion>();
                foreach (var name in PlayFabServer.StatNames())
                {
                    if (request.StatisticName != null && request.StatisticName != name) continue;
                    for (uint v = 0; v <= PlayFabServer.StatVersion(name); v++)
                        list.Add(new PlayerStatisticVersion { StatisticName = name, Version = v, ActivationTime = PlayFabServer.Created });
                }
                return new GetPlayerStatisticVersionsResult { StatisticVersions = list };
            });
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetUserInventory", resultCallback, errorCallback, customData, true, () => new GetUserInventoryResult
            {
                VirtualCurrencyRechargeTimes = PlayFabServer.Recharge(Me),
                Inventory = Me["inventory"].ToObject<List<ItemInstance>>(),
                VirtualCurrency = Me["vc"].ToObject<Dictionary<string, int>>()
            });
        }

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("AddUserVirtualCurrency", resultCallback, errorCallback, customData, true, () =>
            {
                if (request.Amount < 0) throw new PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "Amount must be positive");
                int balance = PlayFabServer.AddCurrency(Me, request.VirtualCurrency, request.Amount);
                return new ModifyUserVirtualCurrencyResult { PlayFabId = PlayFabServer.CurrentPlayFabId, VirtualCurrency = request.VirtualCurrency, BalanceChange = request.Amount, Balance = balance };
            });
        }

        public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("SubtractUserVirtualCurrency", resultCallback, errorCallback, customData, true, () =>
            {
                if (request.Amount < 0) throw new PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "Amount must be positive");
                int balance = PlayFabServer.AddCurrency(Me, request.VirtualCurrency, -request.Amount);
                return new ModifyUserVirtualCurrencyResult { PlayFabId = PlayFabServer.CurrentPlayFabId, VirtualCurrency = request.VirtualCurrency, BalanceChange = -request.Amount, Balance = balance };
            });
        }

        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetPlayerCombinedInfo", resultCallback, errorCallback, customData, true, () =>
            {
                var acc = string.IsNullOrEmpty(request.PlayFabId) ? Me : PlayFabServer.Account(request.PlayFabId);
                if (acc == null) throw new PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "Account not found");
                var payload = new GetPlayerCombinedInfoResultPayload();
                if (request.InfoRequestParameters != null && request.InfoRequestParameters.GetUserVirtualCurrency)
                {
                    payload.UserVirtualCurrencyRechargeTimes = PlayFabServer.Recharge(acc);
                    payload.UserVirtualCurrency = acc["vc"].ToObject<Dictionary<string, int>>();
                }
                return new GetPlayerCombinedInfoResult { PlayFabId = (string)acc["id"], InfoResultPayload = payload };
            });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("UpdateUserTitleDisplayName", resultCallback, errorCallback, customData, true, () =>
            {
                if (string.IsNullOrEmpty(request.DisplayName) || request.DisplayName.Length < 3 || request.DisplayName.Length > 25)
                    throw new PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "DisplayName must be between 3 and 25 characters");
                Me["displayName"] = request.DisplayName;
                PlayFabServer.Changed();
                return new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName };
            });
        }

        public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("UpdateAvatarUrl", resultCallback, errorCallback, customData, true, () =>
            {
                Me["avatarUrl"] = request.ImageUrl ?? string.Empty;
                PlayFabServer.Changed();
                return new EmptyResponse();
            });
        }

        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetPlayerProfile", resultCallback, errorCallback, customData, true, () =>
            {
                var acc = string.IsNullOrEmpty(request.PlayFabId) ? Me : PlayFabServer.Account(request.PlayFabId);
                if (acc == null) throw new PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "Account not found");
                return new GetPlayerProfileResult { PlayerProfile = PlayFabServer.Profile(acc) };
            });
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("ValidateGooglePlayPurchase", resultCallback, errorCallback, customData, true, () =>
            {
                PlayFabServer.ValidateReceipt(request.ReceiptJson);
                return new ValidateGooglePlayPurchaseResult();
            });
        }

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("ValidateIOSReceipt", resultCallback, errorCallback, customData, true, () =>
            {
                PlayFabServer.ValidateReceipt(request.ReceiptData);
                return new ValidateIOSReceiptResult();
            });
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetLeaderboard", resultCallback, errorCallback, customData, true, () =>
            {
                var board = PlayFabServer.Leaderboard(request.StatisticName, null, null);
                int max = Math.Min(request.MaxResultsCount ?? 10, 100);
                return new GetLeaderboardResult { Leaderboard = board.Skip(Math.Max(0, request.StartPosition)).Take(max).ToList(), Version = (int)PlayFabServer.StatVersion(request.StatisticName) };
            });
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetLeaderboardAroundPlayer", resultCallback, errorCallback, customData, true, () =>
            {
                string who = string.IsNullOrEmpty(request.PlayFabId) ? PlayFabServer.CurrentPlayFabId : request.PlayFabId;
                if (PlayFabServer.Account(who) == null) throw new PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "Account not found");
                var board = PlayFabServer.Leaderboard(request.StatisticName, who, null);
                return new GetLeaderboardAroundPlayerResult { Leaderboard = PlayFabServer.Around(board, who, request.MaxResultsCount ?? 10), Version = (int)PlayFabServer.StatVersion(request.StatisticName) };
            });
        }

        public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request, Action<GetFriendLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetFriendLeaderboardAroundPlayer", resultCallback, errorCallback, customData, true, () =>
            {
                string who = string.IsNullOrEmpty(request.PlayFabId) ? PlayFabServer.CurrentPlayFabId : request.PlayFabId;
                if (PlayFabServer.Account(who) == null) throw new PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "Account not found");
                var friends = new HashSet<string> { who };
                if (request.IncludeFacebookFriends != false)
                {
                    foreach (var f in SA.Facebook.SA_FB.Friends().Select(u => u.Id))
                    {
                        var acc = PlayFabServer.FindAccount("fbUser", f);
                        if (acc != null) friends.Add((string)acc["id"]);
                    }
                }
                var board = PlayFabServer.Leaderboard(request.StatisticName, who, friends);
                return new GetFriendLeaderboardAroundPlayerResult { Leaderboard = PlayFabServer.Around(board, who, request.MaxResultsCount ?? 10), Version = (int)PlayFabServer.StatVersion(request.StatisticName) };
            });
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("ExecuteCloudScript", resultCallback, errorCallback, customData, true, () => CloudScript.Execute(request.FunctionName, request.FunctionParameter));
        }
    }
}
