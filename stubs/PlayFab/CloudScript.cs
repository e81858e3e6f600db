// Stands in for the PlayFab server and SDK: the title's cloud script functions (ExecuteCloudScript), one plain method each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab
{
    public static class CloudScript
    {
        // Title data keys of the game tables the functions read (data/title.json "titleData").
        const string TRaces = "SinglePlayerRaces", TMulti = "MultiplayerCategories", TLevels = "PlayerLevels",
            TEnergy = "EnergyShop", TRiders = "RiderShop", TAds = "Ads", TVip = "VipBonus",
            TCrates = "CratePerc", TLootbox = "Lootboxes", TSkins = "BikeSkins", TBikeLevels = "BikeStatsLevel",
            TStats250 = "BikeStattsLevel250", TStats450 = "BikeStattsLevel450", TFans = "FansChallenges",
            TDaily = "DailyRewards", TAch = "Achievements", TFreeCoin = "freecoin_seconds";

        static JObject me;
        static JObject args;
        static object param;
        static List<LogStatement> logs;
        static Random rng;
        static int rngGeneration = int.MinValue;

        static readonly Dictionary<string, Func<object>> functions = new Dictionary<string, Func<object>>
        {
            { "InitializeNewUser", InitializeNewUser }, { "CheckIn", CheckIn },
            { "checkfreecoin", () => FreeCoin(false) }, { "checkfreecoinStart", () => FreeCoin(true) },
            { "BuyEnergy", BuyEnergy }, { "BuyCrate", BuyCrate }, { "BuyRidersCrate", BuyRidersCrate }, { "RewardVideo", RewardVideo },
            { "LootboxGrant", LootboxGrant }, { "LootboxUnlock", LootboxUnlock }, { "LootboxUnlockNow", LootboxUnlockNow }, { "LootboxOpen", LootboxOpen },
            { "UpgradeBikeStats", () => UpgradeBikeStats(1) }, { "UpgradeBikeStatsMax", () => UpgradeBikeStats(Int(A("statQuantity", 3))) },
            { "UpgradeBikeLvl", UpgradeBikeLvl }, { "UpgradeBikeLvlNow", UpgradeBikeLvlNow },
            { "EndGame", () => EndGame(false) }, { "DoubleReward", () => EndGame(true) }, { "EndGameMulti", EndGameMulti }, { "EndGameFans", EndGameFans },
            { "WriteReplaySingleGG", () => WriteReplay("replaysSingle") }, { "WriteReplayGG", () => WriteReplay("replays") }, { "ReadReplayGG", ReadReplayGG },
            { "InitChallengeForPlayer", InitChallengeForPlayer }, { "EndFCTournament", EndFCTournament }, { "CollectAch", CollectAch },
        };

        /// <summary>
        /// Only the function name and parameter arrive here, so a request's RevisionSelection,
        /// SpecificRevision and GeneratePlayStreamEvent have no effect, unlike the service, which
        /// honours them.
        /// </summary>
        public static ExecuteCloudScriptResult Execute(string name, object parameter)
        {
            // Revision is always 1, and the execution time and request counts stay 0; the service
            // reports the revision that ran and measured values.
            var result = new ExecuteCloudScriptResult { FunctionName = name, Revision = 1, Logs = new List<LogStatement>() };
            Func<object> fn;
            if (name == null || !functions.TryGetValue(name, out fn))
            {
                result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + name + " was found to execute" };
                return result;
            }
            // A fixed seed of 7 per engine generation makes every draw repeat from run to run,
            // unlike the unseeded Math.random of the service's JavaScript runtime.
            if (rngGeneration != UnityEngine.EngineHost.Generation) { rngGeneration = UnityEngine.EngineHost.Generation; rng = new Random(7); }
            me = PlayFabServer.Account(PlayFabServer.CurrentPlayFabId);
            param = parameter;
            logs = result.Logs;
            try
            {
                args = Params(parameter);
                result.FunctionResult = fn();
            }
            catch (Exception e)
            {
                if (!(e is PlayFabServer.Fail)) UnityEngine.Debug.LogWarning("[PLAYFAB CLOUDSCRIPT] " + name + ": " + e);
                // Every exception, an invalid-params failure included, is reported as a
                // JavascriptException with the .NET message and stack trace, where the service
                // gives the script's JavaScript stack.
                result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message, StackTrace = e.StackTrace };
            }
            return result;
        }

        // ---------------------------------------------------------------- helpers

        static void Log(string message) { logs.Add(new LogStatement { Level = "Info", Message = message }); }
        static void Stop(string message) { throw new PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, message); }
        /// <summary>
        /// The local clock decides every cooldown and timer here, where the service uses its own
        /// server time; changing the device clock shifts them.
        /// </summary>
        static DateTime Now { get { return DateTime.UtcNow; } }
        static long UnixNow { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
        static string Iso(DateTime t) { return t.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture); }
        static DateTime? ParseIso(JToken t)
        {
            DateTime d;
            return t != null && DateTime.TryParse((string)t, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? d : (DateTime?)null;
        }

        /// <summary>Only public fields are read from the game's classes (anonymous types: their properties), so engine types with computed properties do not recurse.</summary>
        class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                if (t.Name.Contains("AnonymousType")) return base.GetSerializableMembers(t);
                return t.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
            }
        }

        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Error = (s, e) => { e.ErrorContext.Handled = true; }
        });

        static JObject Params(object p)
        {
            if (p == null) return new JObject();
            var t = JToken.FromObject(p, serializer);
            return t as JObject ?? new JObject();
        }

        /// <summary>The named parameter, or for the game's generic parameter classes (keys unknown) the pos-th public field.</summary>
        static JToken A(string name, int pos)
        {
            // The service sees only the member names the SDK serialized; this fallback to the
            // pos-th member, fields first and then properties in metadata order, has no
            // counterpart there.
            var v = args[name];
            if (v != null || param == null) return v;
            var members = param.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).Cast<MemberInfo>()
                .Concat(param.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken)).ToList();
            if (pos >= members.Count) return null;
            var m = members[pos];
            object value = m is FieldInfo ? ((FieldInfo)m).GetValue(param) : ((PropertyInfo)m).GetValue(param);
            return value == null ? null : JToken.FromObject(value, serializer);
        }

        static int Int(JToken t, int def = 0)
        {
            if (t == null || t.Type == JTokenType.Null) return def;
            double d;
            return double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : def;
        }
        static string Str(JToken t) { return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None); }
        static bool True(JToken t) { return t != null && string.Equals(t.ToString(), "true", StringComparison.OrdinalIgnoreCase); }

        /// <summary>A currency code from a table value: a CurrencyType name, its index (C1=0 .. SP=5) or "cur_01".. names.</summary>
        static string Cur(JToken t)
        {
            if (t == null) return "C1";
            if (t.Type == JTokenType.Integer) return PlayFabServer.Currencies[(int)t];
            string s = (string)t;
            switch (s)
            {
                case "cur_01": return "C1"; case "cur_02": return "C2"; case "cur_03": return "C3";
                case "cur_en": return "EN"; case "cur_sw": return "SW"; case "cur_sp": return "SP";
            }
            int i;
            return int.TryParse(s, out i) && i >= 0 && i < 6 ? PlayFabServer.Currencies[i] : s;
        }

        static JToken Table(string key)
        {
            var t = PlayFabServer.TitleTable(key);
            if (t == null) Log("title data '" + key + "' is missing");
            return t;
        }

        /// <summary>Rows of a table: the values of an object, or the items of an array.</summary>
        static IEnumerable<JObject> Rows(JToken table)
        {
            if (table is JObject o) return o.Properties().Select(p => p.Value).OfType<JObject>();
            if (table is JArray a) return a.OfType<JObject>();
            return new JObject[0];
        }

        /// <summary>A row by key: an object's property, a row whose id field equals the key, or an array's index.</summary>
        static JObject Row(JToken table, string key, params string[] idFields)
        {
            if (table == null || key == null) return null;
            if (table is JObject o && o[key] is JObject r) return r;
            var fields = idFields.Length > 0 ? idFields : new[] { "id", "ID", "Id" };
            var found = Rows(table).FirstOrDefault(row => fields.Any(f => row[f] != null && Str(row[f]) == key));
            int i;
            if (found == null && table is JArray a && int.TryParse(key, out i) && i >= 0 && i < a.Count) found = a[i] as JObject;
            return found;
        }

        static JObject RowOrStop(string tableKey, string key, params string[] idFields)
        {
            var row = Row(Table(tableKey), key, idFields);
            if (row == null) Stop("No row '" + key + "' in title data " + tableKey);
            return row;
        }

        static JToken DataJson(string key)
        {
            string s = PlayFabServer.GetData(me, key);
            if (string.IsNullOrEmpty(s)) return null;
            try { return PlayFabSimpleJson.Parse(s); } catch (JsonException) { return new JValue(s); }
        }

        static void SetDataJson(string key, JToken value) { PlayFabServer.SetData(me, key, value.ToString(Formatting.None)); }

        static int DataInt(string key, int def) { return Int(DataJson(key), def); }

        static object Dom(JToken t) { return PlayFabSimpleJson.FromToken(t); }

        static JsonObject Status(string status) { return new JsonObject { { "status", status } }; }

        static void Grant(string code, int amount)
        {
            if (amount == 0) return;
            PlayFabServer.AddCurrency(me, code, amount);
            Log("granted " + amount + " " + code);
        }

        // ---- bikes: inventory items + user data "playerBikeXp" ----

        static JArray BikeXp() { return DataJson("playerBikeXp") as JArray ?? new JArray(); }

        internal static JObject BikeEntry(JArray list, string bikeId, int level = 1)
        {
            var e = list.OfType<JObject>().FirstOrDefault(b => (string)b["ID"] == bikeId);
            if (e == null)
            {
                e = new JObject { ["ID"] = bikeId, ["bike_lvl"] = level, ["spd_lvl"] = 0, ["acc_lvl"] = 0, ["grp_lvl"] = 0, ["upgradeEnd"] = 0 };
                list.Add(e);
            }
            return e;
        }

        static JObject GrantBike(string bikeId, int level = 1)
        {
            var item = PlayFabServer.FindItem(me, "ItemId", bikeId) ?? PlayFabServer.GrantItem(me, bikeId);
            var list = BikeXp();
            BikeEntry(list, bikeId, Math.Max(1, level));
            SetDataJson("playerBikeXp", list);
            Log("granted bike " + bikeId);
            return item;
        }

        static string BikeOfInstance()
        {
            string inst = Str(A("bikeInstanceId", 0));
            var item = PlayFabServer.FindItem(me, "ItemInstanceId", inst);
            if (item == null) Stop("Item instance '" + inst + "' not found in inventory");
            return (string)item["ItemId"];
        }

        static JsonArray BikeAnswer(string status, JArray list)
        {
            return new JsonArray { new JsonObject { { "status", status }, { "playerBikeXp", list.ToString(Formatting.None) } } };
        }

        // ---- xp and levels (user data "xp" = xp inside the level, "playerlevel") ----

        static JsonArray AddXp(int rewxp)
        {
            int level = Math.Max(1, DataInt("playerlevel", 1)), xp = DataInt("xp", 0) + rewxp;
            var levels = Table(TLevels);
            int maxLevel = Rows(levels).Select(r => Int(r["Level"])).DefaultIfEmpty(1).Max();
            bool up = false;
            JObject row;
            while (level < maxLevel && (row = Row(levels, level.ToString(), "Level")) != null && Int(row["XP_Required"]) > 0 && xp >= Int(row["XP_Required"]))
            {
                xp -= Int(row["XP_Required"]);
                level++;
                up = true;
                Grant("C1", Int(row["Reward_Coins"]));
                Grant("C2", Int(row["Reward_Bucks"]));
            }
            PlayFabServer.SetData(me, "xp", xp.ToString());
            PlayFabServer.SetData(me, "playerlevel", level.ToString());
            return new JsonArray { new JsonObject { { "upgrade_lvl", up }, { "rewxp", rewxp }, { "xp", xp } } };
        }

        // ---------------------------------------------------------------- functions

        static object InitializeNewUser()
        {
            if (True(PlayFabServer.GetInternal(me, "initialized"))) return Status("OK");
            var np = PlayFabServer.Title["newPlayer"] as JObject ?? new JObject();
            if (np["userData"] is JObject ud) foreach (var p in ud) PlayFabServer.SetData(me, p.Key, Str(p.Value));
            if (np["currencies"] is JObject vc) foreach (var p in vc) me["vc"][p.Key] = Int(p.Value);
            if (np["items"] is JArray items) foreach (var i in items) PlayFabServer.GrantItem(me, (string)i["ItemId"], (string)i["ItemClass"]);
            if (np["statistics"] is JObject st) foreach (var p in st) PlayFabServer.SetStat(me, p.Key, Int(p.Value));
            PlayFabServer.SetInternal(me, "initialized", true);
            Log("new user initialized");
            return Status("OK");
        }

        static object CheckIn()
        {
            var rows = Rows(Table(TDaily)).ToList();
            int n = Math.Max(1, rows.Count);
            var state = PlayFabServer.GetInternal(me, "checkin") as JObject ?? new JObject { ["last"] = "", ["streak"] = 0 };
            string today = Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), yesterday = Now.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            int streak = Int(state["streak"]);
            if ((string)state["last"] == today) return new JsonObject { { "id", "" }, { "LoginStreak", streak } };
            if ((string)state["last"] != yesterday || streak >= n) streak = 0;
            int index = streak;
            if (index < rows.Count) Grant(Cur(rows[index]["rewType"]), Int(rows[index]["rew"]));
            streak++;
            PlayFabServer.SetInternal(me, "checkin", new JObject { ["last"] = today, ["streak"] = streak });
            return new JsonObject { { "id", index.ToString() }, { "LoginStreak", streak } };
        }

        static object FreeCoin(bool start)
        {
            var end = ParseIso(PlayFabServer.GetInternal(me, "freecoin"));
            double left = end.HasValue ? (end.Value - Now).TotalSeconds : 0;
            if (start && left <= 0)
            {
                left = Int(Table(TFreeCoin), 4 * 3600);
                PlayFabServer.SetInternal(me, "freecoin", Iso(Now.AddSeconds(left)));
            }
            return (long)Math.Max(0, Math.Ceiling(left));
        }

        static object BuyEnergy()
        {
            var row = RowOrStop(TEnergy, Str(A("id", 0)));
            Grant("EN", Int(row["quantity"]));
            return new JsonArray { Status("OK") };
        }

        static object BuyCrate()
        {
            string crate = Str(A("CratesID", 0));
            int quantity = Math.Max(1, Int(A("Quantity", 1), 1));
            var table = Table(TCrates);
            var odds = Rows(table is JObject o && o[crate] != null ? o[crate] : new JArray(Rows(table).Where(r => Str(r["dt_id"] ?? r["crate"]) == crate))).ToList();
            if (odds.Count == 0) Stop("Unknown drop table '" + crate + "'");
            var granted = new JsonArray();
            for (int q = 0; q < quantity; q++)
            {
                // Bikes the player lacks are drawn first (by their odds); with every bike owned, any bike.
                var pool = odds.Where(r => PlayFabServer.FindItem(me, "ItemId", (string)r["bikeId"]) == null).ToList();
                if (pool.Count == 0) pool = odds;
                double total = pool.Sum(r => Math.Max(0.0001, (double)Int(r["perc"], 1))), pick = rng.NextDouble() * total;
                var chosen = pool.Last();
                foreach (var r in pool) { pick -= Math.Max(0.0001, (double)Int(r["perc"], 1)); if (pick <= 0) { chosen = r; break; } }
                var item = GrantBike((string)chosen["bikeId"]);
                granted.Add(new JsonObject { { "ItemId", (string)item["ItemId"] }, { "ItemInstanceId", (string)item["ItemInstanceId"] }, { "ItemClass", (string)item["ItemClass"] } });
            }
            return new JsonArray { new JsonObject { { "response", granted } } };
        }

        static object BuyRidersCrate()
        {
            var row = RowOrStop(TRiders, Str(A("id", 0)));
            GrantBike((string)row["bike"], Int(row["bike_lv"], 1));
            return new JsonArray { Status("OK") };
        }

        static object RewardVideo()
        {
            string key = Str(A("id", 0)) ?? "Ads_recharge";
            var row = RowOrStop(TAds, key);
            var st = PlayFabServer.GetInternal(me, "ads_" + key) as JObject ?? new JObject { ["n"] = 0, ["t"] = "" };
            var last = ParseIso(st["t"]);
            int n = last.HasValue && (Now - last.Value).TotalSeconds <= Int(row["frequency"]) ? Int(st["n"]) : 0;
            if (n >= Math.Max(1, Int(row["sequence"], 1))) Stop("Rewarded video on cooldown");
            PlayFabServer.SetInternal(me, "ads_" + key, new JObject { ["n"] = n + 1, ["t"] = Iso(Now) });
            string vip = Str(DataJson("vipLevel")) ?? "1";
            Grant(Cur(row["currencytype"]), Int(Row(Table(TVip), vip)?["bonus_energy"]));
            return new JsonArray { Status("OK") };
        }

        // ---- lootboxes: user data "lootbox" = {"max":n,"boxes":"<JSON array text>"}; status NONE 0, Locked 1, Unlocking 2, Unlocked 3 ----

        static int lootMax;

        static JArray LootBoxes()
        {
            var d = DataJson("lootbox") as JObject;
            lootMax = d == null ? 2 : Int(d["max"], 2);
            JArray boxes = null;
            try { boxes = d == null ? null : PlayFabSimpleJson.Parse(Str(d["boxes"]) ?? "[]") as JArray; } catch (JsonException) { }
            boxes = boxes ?? new JArray();
            while (boxes.Count < lootMax) boxes.Add(new JObject());
            foreach (JObject b in boxes.OfType<JObject>())
            {
                var end = ParseIso(b["dateEnd"]);
                if (Int(b["status"]) == 2 && end.HasValue && end.Value <= Now) b["status"] = 3;
            }
            return boxes;
        }

        static JsonObject LootAnswer(string status, JArray boxes, bool save = true)
        {
            string text = boxes.ToString(Formatting.None);
            if (save) SetDataJson("lootbox", new JObject { ["max"] = lootMax, ["boxes"] = text });
            return new JsonObject { { "status", status }, { "max", lootMax }, { "boxes", text } };
        }

        static JObject LootBox(JArray boxes, int wanted)
        {
            int i = Int(A("lootboxIndex", 0), -1);
            var b = i >= 0 && i < boxes.Count ? boxes[i] as JObject : null;
            return b != null && b.Count > 0 && Int(b["status"]) == wanted ? b : null;
        }

        static object LootboxGrant()
        {
            var boxes = LootBoxes();
            string id = Str(A("lootboxID", 0));
            if (Row(Table(TLootbox), id) == null) Stop("Unknown lootbox '" + id + "'");
            int slot = boxes.Take(lootMax).ToList().FindIndex(b => !(b is JObject o) || o.Count == 0);
            if (slot >= 0) boxes[slot] = new JObject { ["ID"] = id, ["status"] = 1, ["dateEnd"] = "" };
            return LootAnswer("OK", boxes);
        }

        static object LootboxUnlock()
        {
            var boxes = LootBoxes();
            var b = LootBox(boxes, 1);
            if (b == null || boxes.OfType<JObject>().Any(x => Int(x["status"]) == 2)) return LootAnswer("fail", boxes, false);
            b["status"] = 2;
            b["dateEnd"] = Iso(Now.AddSeconds(Int(Row(Table(TLootbox), (string)b["ID"])?["timeOpen"])));
            return LootAnswer("OK", boxes);
        }

        static object LootboxUnlockNow()
        {
            var boxes = LootBoxes();
            var b = LootBox(boxes, 2) ?? LootBox(boxes, 1);
            if (b == null) return LootAnswer("fail", boxes, false);
            var row = Row(Table(TLootbox), (string)b["ID"]) ?? new JObject();
            var end = ParseIso(b["dateEnd"]) ?? Now.AddSeconds(Int(row["timeOpen"]));
            double step = Math.Max(1, Int(row["timeStep"], 1));
            int price = (int)Math.Ceiling((end - Now).TotalSeconds / step) * Int(row["costStep"]) + Int(row["costFixed"]);
            string cur = Cur(row["costType"]);
            if (PlayFabServer.Balance(me, cur) < price) return LootAnswer("fail", boxes, false);
            Grant(cur, -price);
            b["status"] = 3;
            b["dateEnd"] = Iso(Now);
            return LootAnswer("OK", boxes);
        }

        static object LootboxOpen()
        {
            var boxes = LootBoxes();
            var b = LootBox(boxes, 3);
            if (b == null) return LootAnswer("fail", boxes, false);
            var owned = DataJson("skin") as JArray ?? new JArray();
            var skins = Rows(Table(TSkins)).Select(r => (string)r["id"]).Where(s => s != null && !owned.Any(o => (string)o == s)).ToList();
            string item = skins.Count == 0 ? "" : skins[rng.Next(skins.Count)];
            if (item != "") { owned.Add(item); SetDataJson("skin", owned); Log("granted skin " + item); }
            boxes[boxes.IndexOf(b)] = new JObject();
            var answer = LootAnswer("OK", boxes);
            answer["item"] = item;
            return answer;
        }

        // ---- bike upgrades ----

        static JObject LevelRow(int bikeLevel) { return Row(Table(TBikeLevels), bikeLevel.ToString(), "level", "bike_lvl", "id"); }

        static object UpgradeBikeStats(int quantity)
        {
            string bike = BikeOfInstance(), stat = Str(A("statsId", 1)) ?? "acc";
            bool is250 = Int(A("Max", 2), 250) == 250;
            var list = BikeXp();
            var e = BikeEntry(list, bike);
            var caps = LevelRow(Int(e["bike_lvl"], 1)) ?? new JObject();
            int cap = Int(caps[is250 ? "Max250" : "Max450"]), done = 0;
            var costs = Table(is250 ? TStats250 : TStats450);
            for (int q = 0; q < Math.Max(1, quantity); q++)
            {
                int lvl = Int(e[stat + "_lvl"]);
                var row = Row(costs, lvl.ToString(), "level", "id");
                if (lvl >= cap || row == null || PlayFabServer.Balance(me, "C1") < Int(row["cost"])) break;
                Grant("C1", -Int(row["cost"]));
                e[stat + "_lvl"] = lvl + 1;
                done++;
            }
            if (done == 0) { Log("stat upgrade refused (cap or funds)"); return BikeAnswer("KO", list); }
            SetDataJson("playerBikeXp", list);
            return BikeAnswer("OK", list);
        }

        static object UpgradeBikeLvl()
        {
            string bike = BikeOfInstance();
            var list = BikeXp();
            var e = BikeEntry(list, bike);
            int lvl = Int(e["bike_lvl"], 1);
            var row = LevelRow(lvl);
            if (row == null) Stop("Bike " + bike + " is at its top level");
            if (Int(e["upgradeEnd"]) > UnixNow) Stop("Bike " + bike + " is already upgrading");
            PlayFabServer.AddCurrency(me, "C3", -Int(row["cost"]));
            e["bike_lvl"] = lvl + 1;
            int wait = Int(row["time"]);
            e["upgradeEnd"] = wait > 0 ? UnixNow + wait : 0;
            SetDataJson("playerBikeXp", list);
            return BikeAnswer("OK", list);
        }

        static object UpgradeBikeLvlNow()
        {
            string bike = BikeOfInstance();
            var list = BikeXp();
            BikeEntry(list, bike)["upgradeEnd"] = 0;
            SetDataJson("playerBikeXp", list);
            return BikeAnswer("OK", list);
        }

        // ---- end of race ----

        static object EndGame(bool doubleReward)
        {
            bool win = True(A("win", 1));
            string num = Str(A("num", 0));
            if (doubleReward)
            {
                // The rewarded ad doubles the currency that the last EndGame of this race granted, once.
                var last = PlayFabServer.GetInternal(me, "lastReward") as JObject;
                if (last == null || Str(last["num"]) != num) Stop("No reward to double for race " + num);
                Grant((string)last["cur"], Int(last["amount"]));
                PlayFabServer.SetInternal(me, "lastReward", null);
                return new JsonArray { new JsonObject { { "upgrade_lvl", false }, { "rewxp", 0 }, { "xp", DataInt("xp", 0) } } };
            }
            var race = Row(Table(TRaces), num) ?? args["race"] as JObject;
            if (race == null) Stop("Unknown race " + num);
            var won = DataJson("races_won") as JArray ?? new JArray();
            bool first = win && !won.Any(w => Str(w) == num);
            int amount = Int(race[!win ? "price_l" : first ? "price" : "price_2"]);
            string cur = Cur(race["price_Type"]);
            Grant(cur, amount);
            PlayFabServer.SetInternal(me, "lastReward", new JObject { ["num"] = num, ["cur"] = cur, ["amount"] = amount });
            if (first) { won.Add(Int(num)); SetDataJson("races_won", won); }
            return AddXp(Int(race[win ? "xp" : "xp_l"], win ? 50 : 10));
        }

        static object EndGameMulti()
        {
            bool win = True(A("win", 1));
            var row = RowOrStop(TMulti, Str(A("id", 0)));
            if (win)
            {
                Grant(Cur(row["rewCurType"]), Int(row["reward"]));
                PlayFabServer.SetStat(me, "multiMatchWin", PlayFabServer.GetStat(me, "multiMatchWin") + 1);
            }
            Grant("C3", Int(row[win ? "rew_tk" : "rew_ltk"]));
            return AddXp(Int(row[win ? "xp" : "xp_l"], win ? 50 : 10));
        }

        static JArray FansEntries() { return DataJson("fansChallenge") as JArray ?? new JArray(); }

        static object EndGameFans()
        {
            bool win = True(A("win", 1));
            string id = Str(A("id", 0));
            var ch = RowOrStop(TFans, id, "challengeId", "id");
            int points = Int(ch[win ? "win_points" : "lose_point"]);
            PlayFabServer.SetStat(me, "fans_challenge", PlayFabServer.GetStat(me, "fans_challenge") + points);
            var entry = FansEntries().OfType<JObject>().FirstOrDefault(f => Str(f["id_challenge"]) == id);
            int faction = entry == null ? 0 : Int(entry["faction"]);
            if (faction > 0)
            {
                var res = PlayFabServer.TitleTable("fansChallengeRes") as JObject ?? new JObject { ["faction_1"] = 0, ["faction_2"] = 0 };
                res["faction_" + faction] = Int(res["faction_" + faction]) + points;
                PlayFabServer.SetTitleData("fansChallengeRes", res.ToString(Formatting.None));
            }
            if (win) Grant(Cur(ch["rewType"]), Int(ch["rew"]));
            return new JsonArray { Status("OK") };
        }

        // ---- replays: state "replays"/"replaysSingle" = {num: {playFabId: replay object}} ----

        static object WriteReplay(string store)
        {
            string num = Str(A("num", 0));
            JToken evt = A("EVT", 1);
            JObject replay = null;
            try { replay = PlayFabSimpleJson.Parse(Str(evt) ?? "{}") as JObject; } catch (JsonException) { }
            replay = replay ?? new JObject { ["EVT"] = evt };
            PlayFabServer.StoreRun(store, num, (string)me["id"], replay);
            Log("replay stored for " + num);
            return Status("OK");
        }

        static object ReadReplayGG()
        {
            string num = Str(A("trackId", 0));
            var byTrack = PlayFabServer.State["replays"][num ?? ""] as JObject;
            var theirs = byTrack == null ? null : byTrack.Properties().LastOrDefault(p => p.Name != (string)me["id"] && PlayFabServer.Account(p.Name) != null);
            if (theirs == null) { Log("no replay of another player for track " + num); return new JsonArray(); }
            var replay = (JObject)theirs.Value.DeepClone();
            var acc = PlayFabServer.Account(theirs.Name);
            if (replay["nm"] == null) replay["nm"] = acc["displayName"];
            if (replay["im"] == null) replay["im"] = acc["avatarUrl"];
            var equip = PlayFabServer.GetData(acc, "equip");
            if (replay["id"] == null && equip != null)
            {
                JObject eq = null;
                try { eq = PlayFabSimpleJson.Parse(equip) as JObject; } catch (JsonException) { }
                replay["id"] = eq == null ? equip : eq["bike"];
                if (replay["sk"] == null && eq != null) replay["sk"] = Int(eq["skin"], -1);
            }
            return new JsonArray { new JsonObject { { "response", Dom(replay) } } };
        }

        // ---- fans challenge: user data "fansChallenge" = [{"id_challenge","redeemed_rew","faction"}] ----

        static object InitChallengeForPlayer()
        {
            int id = Int(A("id_challenge", 0)), faction = Int(A("faction", 1));
            var list = FansEntries();
            var entry = list.OfType<JObject>().FirstOrDefault(f => Int(f["id_challenge"]) == id);
            if (entry == null)
            {
                list.Add(new JObject { ["id_challenge"] = id, ["redeemed_rew"] = false, ["faction"] = faction });
                PlayFabServer.SetStat(me, "fans_challenge", 0);
            }
            else entry["faction"] = faction;
            SetDataJson("fansChallenge", list);
            return Status("OK");
        }

        static object EndFCTournament()
        {
            string id = Str(A("fcid", 0));
            var list = FansEntries();
            var entry = list.OfType<JObject>().FirstOrDefault(f => Str(f["id_challenge"]) == id);
            if (entry == null || True(entry["redeemed_rew"]) || Int(entry["faction"]) <= 0) return new JsonArray { new JsonObject { { "res", "KO" } } };
            var ch = RowOrStop(TFans, id, "challengeId", "id");
            var res = PlayFabServer.TitleTable("fansChallengeRes") as JObject ?? new JObject();
            int winner = Int(res["faction_1"]) >= Int(res["faction_2"]) ? 1 : 2;
            // The winning faction's players get the challenge reward, the others half of it.
            int amount = Int(entry["faction"]) == winner ? Int(ch["rew"]) : Int(ch["rew"]) / 2;
            string cur = Cur(ch["rewType"]);
            Grant(cur, amount);
            entry["redeemed_rew"] = true;
            SetDataJson("fansChallenge", list);
            return new JsonArray { new JsonObject { { "res", "OK" }, { "t_rew_type", cur }, { "t_rewq", amount } } };
        }

        // ---- achievements ----

        static object CollectAch()
        {
            string id = Str(A("id", 0));
            var collected = PlayFabServer.GetInternal(me, "ach_collected") as JArray ?? new JArray();
            JObject objective = null, achievement = null;
            foreach (var a in Rows(Table(TAch)))
            {
                objective = Rows(a["objectives"]).FirstOrDefault(o => Str(o["id"]) == id);
                if (objective != null) { achievement = a; break; }
            }
            if (objective == null) return new JsonArray { new JsonObject { { "status", "404" }, { "message", "Unknown achievement " + id } } };
            if (collected.Any(c => Str(c) == id)) return new JsonArray { new JsonObject { { "status", "409" }, { "message", "Already collected" } } };
            int value = AchievementValue(achievement);
            if (value < Int(objective["objective"])) return new JsonArray { new JsonObject { { "status", "400" }, { "message", "Objective not reached: " + value } } };
            collected.Add(id);
            PlayFabServer.SetInternal(me, "ach_collected", collected);
            Grant(Cur(objective["rew_type"]), Int(objective["rew"]));
            return new JsonArray { new JsonObject { { "status", "200" } } };
        }

        /// <summary>The player's current value of an achievement: user data "achievement" = {"stats":[{type,subType,value}],"collected":[ids]}.</summary>
        static int AchievementValue(JObject achievement)
        {
            var saved = DataJson("achievement") as JObject;
            string type = Str(achievement["type"]), sub = Str(achievement["subType"]) ?? "0";
            var stat = Rows(saved == null ? null : saved["stats"]).FirstOrDefault(o => Str(o["type"]) == type && (Str(o["subType"]) ?? "0") == sub);
            return stat == null ? 0 : Int(stat["value"]);
        }
    }
}
