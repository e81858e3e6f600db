// Stands in for the PlayFab server and SDK: the request/result types of PlayFab.ClientModels that the game uses.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest { public string TitleId; public bool? CreateAccount; public string CustomId; }
    public class LoginWithFacebookRequest { public string TitleId; public bool? CreateAccount; public string AccessToken; }
    /// <summary>
    /// SDK results inherit Request and CustomData members from a common base; these result classes
    /// have neither.
    /// </summary>
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; public string SessionTicket; public DateTime? LastLoginTime; }

    public class GetTitleDataRequest { public List<string> Keys; }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }

    public class GetUserDataRequest { public List<string> Keys; public string PlayFabId; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; public uint DataVersion; }
    public class UserDataRecord { public string Value; public DateTime LastUpdated; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public List<string> KeysToRemove; }
    public class UpdateUserDataResult { public uint DataVersion; }

    public class StatisticUpdate { public string StatisticName; public int Value; public uint? Version; }
    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }
    public class StatisticValue { public string StatisticName; public int Value; public uint Version; }
    public class GetPlayerStatisticsRequest { public List<string> StatisticNames; }
    public class GetPlayerStatisticsResult { public List<StatisticValue> Statistics; }
    public class PlayerStatisticVersion { public string StatisticName; public uint Version; public DateTime ActivationTime; }
    public class GetPlayerStatisticVersionsRequest { public string StatisticName; }
    public class GetPlayerStatisticVersionsResult { public List<PlayerStatisticVersion> StatisticVersions; }

    public class ItemInstance
    {
        public string ItemId; public string ItemInstanceId; public string ItemClass; public string CatalogVersion;
        public string DisplayName; public Dictionary<string, string> CustomData;
    }
    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency;
        public Dictionary<string, VirtualCurrencyRechargeTime> VirtualCurrencyRechargeTimes;
    }

    public class CatalogItem
    {
        public string ItemId; public string ItemClass; public string CatalogVersion; public string DisplayName;
        public string Description; public string CustomData; public string ItemImageUrl; public List<string> Tags;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }
    public class GetCatalogItemsRequest { public string CatalogVersion; }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }

    public class SubtractUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
    public class AddUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
    public class ModifyUserVirtualCurrencyResult { public string PlayFabId; public string VirtualCurrency; public int BalanceChange; public int Balance; }

    public class VirtualCurrencyRechargeTime { public int RechargeMax; public DateTime RechargeTime; public int SecondsToRecharge; }
    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserVirtualCurrency; public bool GetUserInventory; public bool GetUserData; public List<string> UserDataKeys;
        public bool GetPlayerStatistics; public bool GetTitleData; public List<string> TitleDataKeys; public bool GetPlayerProfile;
    }
    public class GetPlayerCombinedInfoRequest { public string PlayFabId; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class GetPlayerCombinedInfoResultPayload
    {
        public Dictionary<string, int> UserVirtualCurrency;
        public Dictionary<string, VirtualCurrencyRechargeTime> UserVirtualCurrencyRechargeTimes;
        public List<ItemInstance> UserInventory;
        public Dictionary<string, UserDataRecord> UserData;
        public List<StatisticValue> PlayerStatistics;
        public Dictionary<string, string> TitleData;
        public PlayerProfileModel PlayerProfile;
    }
    public class GetPlayerCombinedInfoResult { public string PlayFabId; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }
    public class UpdateAvatarUrlRequest { public string ImageUrl; }
    public class EmptyResponse { }

    public class PlayerProfileViewConstraints { public bool ShowAvatarUrl; public bool ShowDisplayName; public bool ShowCreated; public bool ShowContactEmailAddresses; }
    public class ContactEmailInfoModel { public string EmailAddress; public string Name; }
    /// <summary>
    /// These are properties here, while the SDK model declares public fields; a serializer that
    /// reads only public fields skips them.
    /// </summary>
    public class PlayerProfileModel
    {
        public string PlayerId { get; set; }
        public string DisplayName { get; set; }
        public string AvatarUrl { get; set; }
        public DateTime? Created { get; set; }
        public string TitleId { get; set; }
        public List<ContactEmailInfoModel> ContactEmailAddresses { get; set; }
    }
    public class GetPlayerProfileRequest { public string PlayFabId; public PlayerProfileViewConstraints ProfileConstraints; }
    public class GetPlayerProfileResult { public PlayerProfileModel PlayerProfile; }

    public class LinkFacebookAccountRequest { public string AccessToken; public bool? ForceLink; }
    public class LinkFacebookAccountResult { }
    public class UnlinkFacebookAccountRequest { }
    public class UnlinkFacebookAccountResult { }

    public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson; public string Signature; public string CurrencyCode; public uint? PurchasePrice; }
    public class ValidateGooglePlayPurchaseResult { }
    public class ValidateIOSReceiptRequest { public string ReceiptData; public string CurrencyCode; public int PurchasePrice; }
    public class ValidateIOSReceiptResult { }

    /// <summary>
    /// These are properties here too, where the SDK declares public fields.
    /// </summary>
    public class PlayerLeaderboardEntry
    {
        public string PlayFabId { get; set; }
        public string DisplayName { get; set; }
        public int StatValue { get; set; }
        public int Position { get; set; }
        public PlayerProfileModel Profile { get; set; }
    }
    public class GetLeaderboardRequest { public string StatisticName; public int StartPosition; public int? MaxResultsCount; public PlayerProfileViewConstraints ProfileConstraints; }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; public int Version; }
    public class GetLeaderboardAroundPlayerRequest { public string StatisticName; public string PlayFabId; public int? MaxResultsCount; public PlayerProfileViewConstraints ProfileConstraints; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; public int Version; }
    public class GetFriendLeaderboardAroundPlayerRequest
    {
        public string StatisticName; public string PlayFabId; public int? MaxResultsCount; public bool? IncludeFacebookFriends;
        public bool? IncludeSteamFriends; public PlayerProfileViewConstraints ProfileConstraints;
    }
    public class GetFriendLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; public int Version; }

    public enum CloudScriptRevisionOption { Live, Latest, Specific }
    public class ExecuteCloudScriptRequest
    {
        public string FunctionName; public object FunctionParameter; public CloudScriptRevisionOption? RevisionSelection;
        public int? SpecificRevision; public bool? GeneratePlayStreamEvent;
    }
    public class ScriptExecutionError { public string Error; public string Message; public string StackTrace; }
    public class LogStatement { public string Level; public string Message; public object Data; }
    public class ExecuteCloudScriptResult
    {
        public string FunctionName; public int Revision; public object FunctionResult; public List<LogStatement> Logs;
        public ScriptExecutionError Error; public double ExecutionTimeSeconds; public int APIRequestsIssued; public int HttpRequestsIssued;
    }
}
