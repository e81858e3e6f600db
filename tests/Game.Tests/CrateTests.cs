using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using PlayFab;
using Xunit;

/// <summary>Crates and lootbox slots: the slots on the paddock, unlocking, paying, opening.</summary>
public class CrateTests : GameTest
{

    static JArray Boxes()
    {
        return JArray.Parse((string)JObject.Parse(PlayFabServer.GetData(Me, "lootbox"))["boxes"]);
    }

    /// <summary>Taps the first listed button whose line holds path (and text).</summary>
    static int UnlockNowPrice(string lootboxId)
    {
        var row = LootboxData.objectList[lootboxId];
        return (int)Math.Ceiling(row.timeOpen / (double)row.timeStep) * row.costStep + row.costFixed;
    }

    [Fact]
    public void SlotsShowEmptyForANewPlayerThenTheStoredCratesWithACountdownThatEndsUnlocked()
    {
        LoginAsGuest();
        string slots = Tap("show LootboxHandler");
        Assert.Contains("(active)", slots);
        Assert.Equal(2, slots.Split("\"Empty\"").Length - 1);

        // Arranged on the server: one crate ends its unlock in 3 s, the other is still locked.
        DateTime end = DateTime.UtcNow.AddSeconds(3);
        var boxes = new JArray(
            new JObject { ["ID"] = "lootbox01", ["status"] = 2, ["dateEnd"] = end.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") },
            new JObject { ["ID"] = "lootbox02", ["status"] = 1, ["dateEnd"] = "" });
        PlayFabServer.SetData(Me, "lootbox", new JObject { ["max"] = 2, ["boxes"] = boxes.ToString(Newtonsoft.Json.Formatting.None) }.ToString());
        Tap("LootboxHandler.Init");

        var unlocking = LootboxHandler.playerLootboxes[0].GUI;
        var locked = LootboxHandler.playerLootboxes[1].GUI;
        Assert.Matches(@"^\ds$", unlocking.text.text);
        Assert.Equal("2", unlocking.buttonPriceText.text);     // one started 600 s step + the fixed 1
        Assert.Equal("Bronze crate", unlocking.info.text);
        Assert.Equal("3h : 00m", locked.text.text);
        Assert.False(locked.button.interactable);               // another crate is unlocking

        // The countdown runs out in Update: the slots are fetched again and the crate can be opened.
        Thread.Sleep(Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds) + 100);
        Tap("frames 1");
        Tap("settle");
        slots = Tap("show LootboxHandler");
        Assert.Contains("LootboxItem/buttonInfoBig: \"Open\"", slots);
        Assert.Contains("LootboxItem(Clone)/buttonInfoBig: \"Open now\"", slots);
        Assert.Contains("Silver crate", slots);
    }

    [Fact]
    public void UnlockPayNowAndOpenWithOneUnlockAtATimeAndNotEnoughMoney()
    {
        LoginAsGuest();
        Tap("LootboxHandler.DEBUGGRANT");
        Tap("LootboxHandler.DEBUGGRANT");
        Assert.Equal(2, Boxes().Count(b => (int?)b["status"] == 1));

        Click("Lootbox/LootboxItem/button");
        Assert.Equal(2, (int)Boxes()[0]["status"]);
        // The second crate waits: its button is off while the first one unlocks.
        Assert.DoesNotContain("LootboxItem(Clone)/button", Tap("buttons"));
        Assert.Equal(1, (int)Boxes()[1]["status"]);

        string id = (string)Boxes()[0]["ID"];
        int price = UnlockNowPrice(id);
        Assert.Equal(price.ToString(), LootboxHandler.playerLootboxes[0].GUI.buttonPriceText.text);

        // Arranged on the server: only 1 C2 left, so paying now is refused.
        int c2 = PlayFabServer.Balance(Me, "C2");
        PlayFabServer.AddCurrency(Me, "C2", 1 - c2);
        Tap("PlayerData.updateMoney");
        Click("Lootbox/LootboxItem/button");
        Assert.True(Logged("[POPUP INAPP HANDLER] Missing " + (price - 1) + " C2"));
        string popup = Tap("show PopUpHandler");
        Assert.Contains("Not enough bucks", popup);
        Assert.Contains("shop? -" + (price - 1), popup);
        Assert.Equal(2, (int)Boxes()[0]["status"]);
        Assert.Equal(1, PlayFabServer.Balance(Me, "C2"));

        PlayFabServer.AddCurrency(Me, "C2", c2 - 1);
        Tap("PlayerData.updateMoney");
        Click("PopUpHandler/Popup/btn1");
        Click("Lootbox/LootboxItem/button");
        Assert.Equal(c2 - price, PlayFabServer.Balance(Me, "C2"));
        Assert.Equal(3, (int)Boxes()[0]["status"]);
        Assert.Contains("LootboxItem/buttonInfoBig: \"Open\"", Tap("show LootboxHandler"));

        Click("Lootbox/LootboxItem/button", "Open");
        Assert.Equal(0, ((JObject)Boxes()[0]).Count);
        string skin = (string)JArray.Parse(PlayFabServer.GetData(Me, "skin")).Single();
        Assert.Contains(skin, SkinPlayerData.objectList);
        Assert.Contains("(active)", Tap("show CrateOpenHandler"));
    }

    [Fact]
    public void OpeningACrateShowsTheRiderMarksTheNewSkinAndGoesBackToThePaddock()
    {
        LoginAsGuest();
        Tap("LootboxHandler.DEBUGGRANT");
        Click("Lootbox/LootboxItem/button");
        // Paid now, and opened while the bucks still roll down on the top bar.
        Tap("call click " + ButtonIndex("Lootbox/LootboxItem/button"));
        Tap("frames 2");
        Click("Lootbox/LootboxItem/button", "Open");
        string skin = (string)JArray.Parse(PlayFabServer.GetData(Me, "skin")).Single();
        var bike = BikeData.objectList[skin.Split('-')[0]];

        string crate = Tap("show CrateOpenHandler");
        Assert.Contains("[off] panelInfo", crate);
        Assert.Contains("[on ] btnOpen", crate);
        Assert.False(Find<BarraManager>() != null && Find<BarraManager>().gameObject.activeInHierarchy);

        int stats = UnityEngine.EngineHost.Log.Count(l => l.Contains("[PLAYER DATA] Bike stats updated."));
        Click("Panel_crateopen/btnOpen");
        crate = Tap("show CrateOpenHandler");
        Assert.Contains("[on ] panelInfo", crate);
        Assert.Contains("panelInfoText: \"" + bike.DisplayName + "\n" + bike.number + "\n" + bike.manufacturerName + " " + bike.modelName + "\"", crate);
        Assert.Contains(skin, BikeData.newSkin);                 // a paint, not a bike id: a new skin
        Assert.DoesNotContain(skin, BikeData.newBikes);
        Assert.True(UnityEngine.EngineHost.Log.Count(l => l.Contains("[PLAYER DATA] Bike stats updated.")) > stats);

        Click("Panel_crateopen/btnContinue");
        Assert.Contains("(active)", Tap("show PaddockHandler"));
        Assert.Contains("(active)", Tap("show BarraManager"));

        // The bar, back on, rolls the next change of the bucks.
        int c2 = PlayFabServer.Balance(Me, "C2");
        PlayFabServer.AddCurrency(Me, "C2", 50);
        Tap("PlayerData.updateMoney");
        Assert.True(Logged("Counter lbl_Hard_Currency started from '" + c2 + "' to '" + (c2 + 50) + "'"));
    }
}
