/*
 * These tests drive the shipyard through PlayerMenu's buttons and singletons against the local
 * test server: placing modules, saving, buying and selling ships, buying slots, repairs and
 * starting battles. Buy and Sell wait for the UI to settle before or after the click, and Balances
 * checks both the stored currencies and the texts on screen. SettleBattles posts battle results
 * straight to the server under the player's session to change level or durability without playing.
 * Currency checks rest on a start of 1000 soft and 50 hard: for example, a 300 Scout leaves 700
 * and 50.
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UI.Popup;
using UnityEngine;
using Xunit;

/// <summary>The shipyard's jobs through the PlayerMenu scene's buttons and objects, against the server stand-in.</summary>
public class ShipyardTests : GameTest
{
    private static void Click(string button)
    {
        Commands.Click(button, null, new string[0]);
    }

    private static bool Balances(int soft, int hard)
    {
        // Both the data and the labels must agree, so a stale label fails the check as much as a
        // wrong balance.
        return PlayerData.softCurrency == soft && PlayerData.hardCurrency == hard && TextOf("SoftText") == "Soft " + soft && TextOf("HardText") == "Hard " + hard;
    }

    /// <summary>Shows the empty slot's category and buys its ship with the Buy button.</summary>
    private static void Buy(int slot, string category)
    {
        ShipyardUI.Instance.ShowSlot(slot);
        Click(category);
        // The Buy button is clicked only once it exists and the doors have finished opening; an
        // earlier click has nowhere to land.
        Assert.True(RunUntil(() => GameObject.Find("BuyButton") != null && UI.Doors.Instance.IsOpen()));
        Click("BuyButton");
    }

    private static void Sell(int slot)
    {
        ShipyardUI.Instance.ShowSlot(slot);
        Click("SellButton");
        // A sale is done when the slot is empty and the category list is back, which Buy then
        // needs.
        Assert.True(RunUntil(() => ShipyardUI.Instance.GetShip(slot) == null && GameObject.Find("ShipCategories") != null));
    }

    [Fact]
    public void ModulesGoOnlyOnCellsTheirCategoryFitsAndSavingReloadsTheShip()
    {
        EnterPlayerMenu("Yard");
        ModulePicker.Instance.Pick("Reactor");
        ShipyardUI.Instance.PlaceModule(2, 1);
        // A power module at (2,1) is refused, because that cell only takes external modules.
        Assert.Equal("Reactor (Power) does not fit an External cell", TextOf("ShipyardMessage"));

        ModulePicker.Instance.Pick("Cannon");
        ShipyardUI.Instance.PlaceModule(2, 1);
        ModulePicker.Instance.Pick("Thruster");
        ShipyardUI.Instance.PlaceModule(2, 2);
        ShipyardUI.Instance.RemoveModule(0, 1);
        // One row per y. "-" marks an empty cell and "(External)" an empty cell of that kind;
        // removing (0,1) leaves it showing its category.
        Assert.Equal("y0: - | Cannon | -\ny1: (External) | Reactor | Cannon\ny2: Thruster | - | Thruster\n", TextOf("GridText"));
        Assert.Equal("100% (10/10)", TextOf("PowerText"));

        string built = ShipyardUI.Instance.GetShip(0).GetData();
        Click("SaveButton");
        // Saving is complete when the stored slot data, the reloaded ship and its original data
        // all equal the ship as built.
        Assert.True(RunUntil(() => Shipyard.Instance.GetSlotData(0).main == built && ShipyardUI.Instance.GetShip(0) != null
            && ShipyardUI.Instance.GetShip(0).GetOriginalData() == built));
        Assert.Empty(Host.Errors);
    }

    /// <summary>A sale may give a hard refund (the stand-in's recycle chance), so hard is counted from after each sale.</summary>
    [Fact]
    public void ABoughtShipCostsTheShownPriceShortOfSoftItCostsHardAndShortOfHardTheShopOpens()
    {
        EnterPlayerMenu("Yard");
        Buy(1, "Fighter");
        Assert.Equal("Scout - 300", TextOf("BuyText"));
        Assert.True(RunUntil(() => ShipyardUI.Instance.GetShip(1) != null && Balances(700, 50)));
        Sell(1);
        // Hard is read again after each sale because a sale can refund hard.
        int hard = PlayerData.hardCurrency;
        Buy(1, "Corvette");
        // The Warden costs 600 of the 700 soft left after the Scout's sale, leaving 100.
        Assert.True(RunUntil(() => ShipyardUI.Instance.GetShip(1) != null && Balances(100, hard)));
        Assert.Equal("Warden", ShipyardUI.Instance.GetShip(1).blueprintId);

        Sell(1);
        hard = PlayerData.hardCurrency;
        Buy(1, "Corvette");
        RunFrames(1);
        var popup = Object.FindObjectOfType<NotEnoughSoftPopup>();
        // With 100 soft the popup shows the 600 soft cost and the 30 hard that can replace it.
        Assert.Equal(new[] { "600", "30" }, new[] { TextOf("m_softText"), TextOf("m_hardText") });
        popup.AcceptAndUseHard();
        // Paying with hard leaves soft untouched at 100 and takes 30 hard.
        Assert.True(RunUntil(() => ShipyardUI.Instance.GetShip(1) != null && Balances(100, hard - 30)));

        Sell(1);
        hard = PlayerData.hardCurrency;
        Buy(1, "Corvette");
        RunFrames(1);
        Object.FindObjectOfType<NotEnoughSoftPopup>().AcceptAndUseHard();
        Object.FindObjectOfType<NotEnoughHardPopup>().CloseAndShowShop();
        Assert.NotNull(Object.FindObjectOfType<ShopPopup>());
        RunFrames(30);
        // After the shop opens, thirty frames pass and nothing has been charged.
        Assert.True(Balances(100, hard));
    }

    [Fact]
    public void ABoughtSlotOpensAtOnceAndTheNextNeedsItsPrice()
    {
        EnterPlayerMenu("Yard");
        ShipyardUI.Instance.ShowSlot(2);
        // Slot 2 costs 800: 1000 - 800 leaves 200 soft, and hard stays 50.
        Assert.Equal("Slot price 800 soft", TextOf("SlotText"));
        Click("BuySlotButton");
        Assert.True(RunUntil(() => Balances(200, 50) && TextOf("m_shipNameText") == "Empty slot"));
        Assert.Null(GameObject.Find("BuySlotButton"));

        ShipyardUI.Instance.ShowSlot(3);
        Click("BuySlotButton");
        // Slot 3 costs 2500, more than the 200 left, so the number of open slots stays at 3.
        Assert.Equal("Not enough soft: the slot costs 2500", TextOf("ShipyardMessage"));
        RunFrames(30);
        Assert.Equal(3, Shipyard.Instance.slotsOpen);
    }

    /// <summary>Battles settled straight on the stand-in as the player's session, against the opponent it hands out.</summary>
    private static void SettleBattles(int count, bool won)
    {
        // Converting the anonymous object through JObject into a string dictionary makes every
        // field a form value, which is why fields such as slot are given as strings. Blocking on
        // .Result keeps each post in order.
        System.Func<string, object, string> post = (action, fields) =>
        {
            var form = JObject.FromObject(fields).ToObject<Dictionary<string, string>>();
            form["sessionID"] = PlayerData.sessionId;
            return new HttpClient().PostAsync("http://localhost:8888/" + action, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        };
        for (int i = 0; i < count; i++)
        {
            string opponent = (string)JObject.Parse(post("FindLeagueOpponent", new { slot = "0" }))["opponent"];
            // When the server has no opponent ("empty"), a minimal Scout is sent as the enemy
            // ship.
            string enemy = opponent != "empty" ? opponent : JsonConvert.SerializeObject(new { main = "{\"blueprint\":\"Scout\"}" });
            post("VerifyBattleResult", new { replay = JsonConvert.SerializeObject(new { result = won, enemyShip = enemy }) });
        }
    }

    /// <summary>Five wins (and the daily quest's experience) make level 2: 5% off a level 1 ship.</summary>
    [Fact]
    public void AboveTheShipsLevelThePriceShownAndChargedHasTheLevelDiscount()
    {
        EnterPlayerMenu("Yard");
        SettleBattles(5, true);
        // A new login picks up the level gained on the server; Answered() waits for its replies
        // before the purchase.
        ServerManager.Instance.Login();
        Assert.True(RunUntil(() => PlayerData.playerLevel == 2 && Answered() && ShipyardUI.Instance.GetShip(0) != null));
        int soft = PlayerData.softCurrency, hard = PlayerData.hardCurrency;
        Buy(1, "Fighter");
        // Level 2 against a level 1 ship gives 5% off: 300 * 0.95 = 285.
        Assert.Equal("Scout - 285", TextOf("BuyText"));
        Assert.True(RunUntil(() => ShipyardUI.Instance.GetShip(1) != null && Balances(soft - 285, hard)));
    }

    /// <summary>Five lost battles put the starting ship (durability 10) in repair.</summary>
    [Fact]
    public void BattleWithAShipInRepairOffersTheInstantRepair()
    {
        EnterPlayerMenu("Yard");
        SettleBattles(5, false);
        // Fetching the timers brings the in-repair state into the slot text.
        ServerManager.Instance.FetchTimers();
        Assert.True(RunUntil(() => TextOf("SlotText") != null && TextOf("SlotText").StartsWith("Durability 0/10, in repair ")));
        Assert.EndsWith("s (instant repair 2 hard)", TextOf("SlotText"));

        Click("BattleButton");
        Object.FindObjectOfType<YesNoPopup>().OnYes();
        // Accepting the instant repair brings durability back to 10 and hard from 50 to 48, and
        // the game stays on PlayerMenu.
        Assert.True(RunUntil(() => TextOf("SlotText") == "Durability 10/10" && TextOf("HardText") == "Hard 48"));
        Assert.Equal("PlayerMenu", Application.loadedLevelName);
    }

    [Fact]
    public void PracticeFromTheShipyardStartsAPracticeBattle()
    {
        EnterPlayerMenu("Yard");
        Click("PracticeButton");
        Assert.True(RunUntil(() => Application.loadedLevelName == "RerollScene"));
        Assert.True(BattleManager.Instance.isPracticeMatch);
    }

    [Fact]
    public void TheBattleResultOffersTheSaleTheServerAllowed()
    {
        EnterPlayerMenu("Yard");
        Click("BattleButton");
        // The battle can be started only after RerollScene has loaded and a ship exists in it.
        Assert.True(RunUntil(() => Application.loadedLevelName == "RerollScene" && Object.FindObjectOfType<Ship>() != null));
        Click("Fight");
        Assert.True(RunUntil(() => Application.loadedLevelName == "BattleScene" && GameObject.Find("UI").GetComponent<Animator>() != null
            && Host.AnimatorState(GameObject.Find("UI").GetComponent<Animator>()) == "ShowBattleMeters"));
        BattleManager.Instance.Forfeit();
        Assert.True(RunUntil(() => GameObject.Find("ResultText") != null));
        RunFrames(1);
        // By default the server has not allowed a sale, so no Sell button shows.
        Assert.Null(GameObject.Find("SellButton"));

        // Allowing the sale shows the button on the next frame, then the sale empties slot 0 and
        // hides the button again.
        BattleManager.Instance.canSellLastShip = true;
        RunFrames(1);
        Assert.Equal("Sell your ship for 0 hard", TextOf("SellText"));
        Click("SellButton");
        Assert.True(RunUntil(() => Shipyard.Instance.GetSlotData(0) == null));
        RunFrames(1);
        Assert.Null(GameObject.Find("SellButton"));
    }
}
