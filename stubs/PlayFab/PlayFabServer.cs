// Stands in for the PlayFab server and SDK: the one in-process title (accounts, data, statistics, inventory, currencies, title data, catalog), saved under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab
{
    public static class PlayFabServer
    {
        /// <summary>Host hook: receipts (ReceiptJson / ReceiptData text) that the billing stand-in marked as paid.</summary>
        public static HashSet<string> PaidReceipts = new HashSet<string>();
        /// <summary>Host hook: Facebook access token -> Facebook user id. A token not listed is itself the user id.</summary>
        public static Dictionary<string, string> FacebookTokens = new Dictionary<string, string>();

        public static readonly string[] Currencies = { "C1", "C2", "C3", "EN", "SW", "SP" };

        public class Fail : Exception
        {
            public PlayFabErrorCode Code; public int HttpCode;
            public Fail(PlayFabErrorCode code, string message, int httpCode = 400) : base(message) { Code = code; HttpCode = httpCode; }
        }

        static JObject state;
        static JObject title;
        static int generation = int.MinValue;
        static bool changed;
        static string currentId;

        /// <summary>The logged-in player of this app run (null before a login; cleared when EngineHost.Generation changes).</summary>
        public static string CurrentPlayFabId { get { Ensure(); return currentId; } set { Ensure(); currentId = value; } }

        /// <summary>The whole saved title state: {"counter", "accounts": {id: account}, "titleData": {key: overriding value}, "statVersions", "replays"}.</summary>
        public static JObject State { get { Ensure(); return state; } }

        public static DateTime Created { get { return new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc); } }

        static string StatePath
        {
            get
            {
                string dir = UnityEngine.Application.persistentDataPath;
                return string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "playfab-title.json");
            }
        }

        /// <summary>Loads the state when first needed and again whenever EngineHost.Generation changes.</summary>
        public static void Ensure()
        {
            if (state != null && generation == UnityEngine.EngineHost.Generation) return;
            generation = UnityEngine.EngineHost.Generation;
            currentId = null;
            title = null;
            string path = StatePath;
            bool fresh = path == null || !File.Exists(path);
            state = fresh ? new JObject() : (JObject)PlayFabSimpleJson.Parse(File.ReadAllText(path));
            foreach (var k in new[] { "accounts", "titleData", "statVersions", "replays", "replaysSingle" })
                if (!(state[k] is JObject)) state[k] = new JObject();
            if (state["counter"] == null) state["counter"] = 0;
            if (fresh) SeedRiders();
        }

        /// <summary>A new state starts with the other riders of title.json "riders": an account each, with its display name, Facebook id, statistics and stored runs ({track: replay}).</summary>
        static void SeedRiders()
        {
            if (!(Title["riders"] is JArray riders)) return;
            foreach (JObject r in riders)
            {
                var acc = Account(CreateAccount(null));
                acc["displayName"] = r["displayName"];
                acc["fbUser"] = r["fbUser"];
                acc["stats"] = r["stats"].DeepClone();
                foreach (var run in (JObject)r["replays"]) StoreRun("replays", run.Key, (string)acc["id"], run.Value.DeepClone());
            }
        }

        /// <summary>Keeps a player's run on a track (its last one): state[store] = {track: {playFabId: replay}}.</summary>
        public static void StoreRun(string store, string track, string playFabId, JToken replay)
        {
            var byTrack = State[store][track] as JObject ?? new JObject();
            byTrack[playFabId] = replay;
            State[store][track] = byTrack;
            Changed();
        }

        public static void Changed() { changed = true; }

        public static void Save()
        {
            changed = false;
            string path = StatePath;
            if (path == null || state == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, state.ToString(Formatting.Indented));
        }

        public static void SaveIfChanged() { if (changed) Save(); }

        static string NewId(ulong kind)
        {
            long n = (long)state["counter"] + 1;
            state["counter"] = n;
            return (kind + (ulong)n * 0x9E3779B1UL).ToString("X16");
        }

        /// <summary>Creates an empty account (used by the logins; a test may seed other players with it) and returns its PlayFab id.</summary>
        public static string CreateAccount(string customId)
        {
            Ensure();
            string id = NewId(0x5A17000000000000UL);
            var vc = new JObject();
            foreach (var c in Currencies) vc[c] = 0;
            var acc = new JObject
            {
                ["id"] = id, ["created"] = DateTime.UtcNow.ToString("o"), ["displayName"] = null, ["avatarUrl"] = "",
                ["data"] = new JObject(), ["internal"] = new JObject(), ["stats"] = new JObject(), ["inventory"] = new JArray(), ["vc"] = vc
            };
            if (customId != null) acc["customId"] = customId;
            ((JObject)state["accounts"])[id] = acc;
            Changed();
            return id;
        }

        public static JObject Account(string playFabId)
        {
            Ensure();
            return playFabId == null ? null : state["accounts"][playFabId] as JObject;
        }

        public static JObject FindAccount(string field, string value)
        {
            Ensure();
            if (string.IsNullOrEmpty(value)) return null;
            return ((JObject)state["accounts"]).Properties().Select(p => (JObject)p.Value).FirstOrDefault(a => (string)a[field] == value);
        }

        public static string FacebookUserOf(string token)
        {
            if (string.IsNullOrEmpty(token)) throw new Fail(PlayFabErrorCode.InvalidParams, "AccessToken is required");
            string user;
            if (FacebookTokens.TryGetValue(token, out user)) return user;
            return token.StartsWith("fbtoken-") ? token.Substring(8) : token;
        }

        public static PlayerProfileModel Profile(JObject acc)
        {
            return new PlayerProfileModel
            {
                PlayerId = (string)acc["id"], DisplayName = (string)acc["displayName"], AvatarUrl = (string)acc["avatarUrl"],
                Created = DateTime.Parse((string)acc["created"], null, System.Globalization.DateTimeStyles.RoundtripKind),
                TitleId = PlayFabSettings.TitleId, ContactEmailAddresses = new List<ContactEmailInfoModel>()
            };
        }

        // ---- user data (internal data lives beside it in "internal", never sent to the client) ----

        public static string GetData(JObject acc, string key)
        {
            var rec = acc["data"][key];
            return rec == null ? null : (string)rec["Value"];
        }

        public static void SetData(JObject acc, string key, string value)
        {
            var data = (JObject)acc["data"];
            if (value == null) data.Remove(key);
            else data[key] = new JObject { ["Value"] = value, ["LastUpdated"] = DateTime.UtcNow.ToString("o") };
            Changed();
        }

        public static JToken GetInternal(JObject acc, string key) { return acc["internal"][key]; }
        public static void SetInternal(JObject acc, string key, JToken value) { acc["internal"][key] = value; Changed(); }

        // ---- statistics ----

        public static void SetStat(JObject acc, string name, int value)
        {
            if (string.IsNullOrEmpty(name)) throw new Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            acc["stats"][name] = value;
            Changed();
        }

        public static int GetStat(JObject acc, string name) { var v = acc["stats"][name]; return v == null ? 0 : (int)v; }

        public static uint StatVersion(string name) { var v = State["statVersions"][name ?? ""]; return v == null ? 0 : (uint)v; }

        public static IEnumerable<string> StatNames()
        {
            return ((JObject)State["accounts"]).Properties().SelectMany(p => ((JObject)p.Value["stats"]).Properties().Select(s => s.Name)).Distinct();
        }

        /// <summary>Ranked entries (highest value first) of every account holding the statistic, or of the given ids; "include" is listed with 0 when it holds none.</summary>
        public static List<PlayerLeaderboardEntry> Leaderboard(string statName, string include, HashSet<string> only)
        {
            var list = new List<PlayerLeaderboardEntry>();
            foreach (var p in ((JObject)State["accounts"]).Properties())
            {
                var acc = (JObject)p.Value;
                if (only != null && !only.Contains(p.Name)) continue;
                var v = acc["stats"][statName ?? ""];
                if (v == null && p.Name != include) continue;
                var profile = Profile(acc);
                list.Add(new PlayerLeaderboardEntry
                {
                    PlayFabId = p.Name, DisplayName = profile.DisplayName, StatValue = v == null ? 0 : (int)v,
                    Profile = new PlayerProfileModel { PlayerId = p.Name, DisplayName = profile.DisplayName, AvatarUrl = profile.AvatarUrl }
                });
            }
            list = list.OrderByDescending(e => e.StatValue).ToList();
            for (int i = 0; i < list.Count; i++) list[i].Position = i;
            return list;
        }

        public static List<PlayerLeaderboardEntry> Around(List<PlayerLeaderboardEntry> board, string playFabId, int max)
        {
            max = Math.Max(1, Math.Min(max, 100));
            int idx = board.FindIndex(e => e.PlayFabId == playFabId);
            int start = Math.Max(0, Math.Min(idx - (max - 1) / 2, board.Count - max));
            return board.Skip(start).Take(max).ToList();
        }

        // ---- currencies and inventory ----

        /// <summary>Adds (or with a negative amount subtracts) a currency; InsufficientFunds when the balance would go below zero.</summary>
        public static int AddCurrency(JObject acc, string code, int amount)
        {
            if (code == null || !Currencies.Contains(code)) throw new Fail(PlayFabErrorCode.InvalidVirtualCurrency, "Invalid virtual currency: " + code);
            Recharge(acc);
            int balance = (int)acc["vc"][code] + amount;
            if (balance < 0) throw new Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds: " + code + " " + acc["vc"][code] + " < " + (-amount));
            acc["vc"][code] = balance;
            Changed();
            Recharge(acc);
            return balance;
        }

        /// <summary>
        /// Recharging currencies (title.json "rechargeCurrencies": {code: {"RechargeRate": per day, "RechargeMax"}}): below its
        /// max a currency gains one unit every 86400/RechargeRate s, counted from acc "recharge"[code] (unix seconds). Answers
        /// each one's recharge time, as GetUserInventory does.
        /// </summary>
        public static Dictionary<string, VirtualCurrencyRechargeTime> Recharge(JObject acc)
        {
            var times = new Dictionary<string, VirtualCurrencyRechargeTime>();
            if (!(Title["rechargeCurrencies"] is JObject defs)) return times;
            if (!(acc["recharge"] is JObject from)) acc["recharge"] = from = new JObject();
            double now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
            foreach (var d in defs)
            {
                int max = (int)d.Value["RechargeMax"], balance = Balance(acc, d.Key);
                double period = 86400.0 / (double)d.Value["RechargeRate"];
                double? old = from[d.Key] == null ? (double?)null : (double)from[d.Key];
                double start = old ?? now;
                int gained = Math.Min(Math.Max(0, max - balance), (int)((now - start) / period));
                double? next = balance + gained >= max ? (double?)null : start + gained * period;
                if (gained > 0 || next != old)
                {
                    acc["vc"][d.Key] = balance + gained;
                    if (next == null) from.Remove(d.Key); else from[d.Key] = next.Value;
                    Changed();
                }
                double at = (next ?? now) + period;
                times[d.Key] = new VirtualCurrencyRechargeTime { RechargeMax = max, RechargeTime = DateTime.UnixEpoch.AddSeconds(at), SecondsToRecharge = (int)Math.Ceiling(at - now) };
            }
            return times;
        }

        public static int Balance(JObject acc, string code) { var v = acc["vc"][code ?? ""]; return v == null ? 0 : (int)v; }

        /// <summary>Adds an item instance to the inventory; the item class comes from the catalog when not given.</summary>
        public static JObject GrantItem(JObject acc, string itemId, string itemClass = null)
        {
            if (itemClass == null)
            {
                var ci = Catalog(null).FirstOrDefault(c => (string)c["ItemId"] == itemId);
                itemClass = ci == null ? null : (string)ci["ItemClass"];
            }
            var item = new JObject { ["ItemId"] = itemId, ["ItemInstanceId"] = NewId(0x17E0000000000000UL), ["ItemClass"] = itemClass, ["CatalogVersion"] = "allitem", ["CustomData"] = new JObject() };
            ((JArray)acc["inventory"]).Add(item);
            Changed();
            return item;
        }

        public static JObject FindItem(JObject acc, string field, string value)
        {
            return acc["inventory"].Cast<JObject>().FirstOrDefault(i => (string)i[field] == value);
        }

        public static void ValidateReceipt(string receipt)
        {
            if (string.IsNullOrEmpty(receipt) || !PaidReceipts.Contains(receipt))
                throw new Fail(PlayFabErrorCode.InvalidReceipt, "Receipt is not valid: the purchase was not paid");
            PaidReceipts.Remove(receipt);
            // As PlayFab does, the catalog item whose ItemId is the receipt's productId is granted (its bundled currencies, or the item).
            string productId = null;
            try { productId = (string)JObject.Parse(receipt)["productId"]; } catch (JsonException) { }
            var ci = productId == null ? null : Catalog(null).FirstOrDefault(c => (string)c["ItemId"] == productId);
            if (ci == null) return;
            var me = Account(CurrentPlayFabId);
            var vcs = ci["Bundle"] == null ? null : ci["Bundle"]["BundledVirtualCurrencies"] as JObject;
            if (vcs != null) foreach (var p in vcs) AddCurrency(me, p.Key, (int)p.Value);
            else GrantItem(me, productId, (string)ci["ItemClass"]);
            // A bought bike also gets its level row (user data "playerBikeXp"), as the cloud scripts give a won bike.
            if (vcs == null && ((string)ci["ItemClass"]).StartsWith("bike"))
            {
                var xp = JArray.Parse(GetData(me, "playerBikeXp") ?? "[]");
                CloudScript.BikeEntry(xp, productId);
                SetData(me, "playerBikeXp", xp.ToString(Formatting.None));
            }
        }

        // ---- title data and catalog (data/title.json; title data changed by the server is kept in the state) ----

        public static JObject Title
        {
            get
            {
                Ensure();
                if (title == null)
                {
                    string dir = UnityEngine.EngineHost.DataPath ?? "data";
                    string path = Path.Combine(dir, "title.json");
                    if (!File.Exists(path)) path = Path.Combine(dir, "data", "title.json");
                    title = File.Exists(path) ? (JObject)PlayFabSimpleJson.Parse(File.ReadAllText(path)) : new JObject();
                    if (UnityEngine.EngineHost.DataPath != null && !File.Exists(path)) UnityEngine.Debug.LogWarning("[PLAYFAB SERVER] No title.json under " + dir);
                }
                return title;
            }
        }

        public static IEnumerable<string> TitleDataKeys()
        {
            var keys = new List<string>();
            if (Title["titleData"] is JObject td) keys.AddRange(td.Properties().Select(p => p.Name));
            keys.AddRange(((JObject)State["titleData"]).Properties().Select(p => p.Name));
            return keys.Distinct();
        }

        /// <summary>The title data value as PlayFab serves it: a string (a JSON value that is not a string is served as its JSON text).</summary>
        public static string TitleDataString(string key)
        {
            var v = State["titleData"][key] ?? (Title["titleData"] == null ? null : Title["titleData"][key]);
            if (v == null || v.Type == JTokenType.Null) return null;
            return v.Type == JTokenType.String ? (string)v : v.ToString(Formatting.None);
        }

        /// <summary>The title data value parsed as JSON (a string holding JSON is parsed), or null.</summary>
        public static JToken TitleTable(string key)
        {
            string s = TitleDataString(key);
            if (s == null) return null;
            try { return PlayFabSimpleJson.Parse(s); } catch (JsonException) { return new JValue(s); }
        }

        public static void SetTitleData(string key, string value) { State["titleData"][key] = value; Changed(); }

        public static IEnumerable<JObject> Catalog(string version)
        {
            var cat = Title["catalog"] as JObject;
            if (cat == null) return new JObject[0];
            var lists = version == null ? cat.Properties().Select(p => p.Value) : new[] { cat[version] };
            return lists.Where(l => l is JArray).SelectMany(l => l.Cast<JObject>());
        }
    }
}
