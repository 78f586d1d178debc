/*
 * Exercises PopupManager and the individual popup components, starting each test from IntroScene
 * through Ready. Popups opened through PopupManager's Show methods appear as "(Clone)" objects.
 * Others are built directly with Scenes.Make, given field name and value pairs, so a component can
 * be tested outside its scene. Find<T> returns null for a missing object instead of throwing,
 * which lets tests assert both that a popup exists and that it is gone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PopupTests : GameTest
{
    /// <summary>
    /// A new player at the nickname prompt: singletons, config and bundle in.
    /// </summary>
    private static PopupManager Ready()
    {
        Launch("IntroScene");
        return PopupManager.Instance;
    }

    private static T Find<T>(string name) where T : Component
    {
        GameObject go = GameObject.Find(name);
        // GameObject.Find skips inactive objects, so a closed or hidden popup also yields null.
        return go == null ? null : go.GetComponent<T>();
    }

    [Fact]
    public void NicknameShowsTheLoadPopupUntilTheServerAnswers()
    {
        PopupManager popups = Ready();
        // An empty nickname still goes to the server. The load popup shows at once and stays until
        // the error answer arrives.
        NicknamePrompt.Instance.Submit(string.Empty);
        Assert.True(popups.IsLoading());
        Assert.True(RunUntil(() => !popups.IsLoading()));
        Assert.Equal("Invalid nickname", TextOf("m_errorText"));
    }

    [Fact]
    public void ServerErrorWarningStaysThroughCloseAllClosable()
    {
        PopupManager popups = Ready();
        int ok = 0;
        popups.ShowOkPopup("Hi", "Text", "Fine", null);
        // An unknown session id makes the server reject the timers request.
        PlayerData.sessionId = "unknown";
        popups.ShowLoadPopup();
        ServerManager.Instance.FetchTimers();
        Assert.True(RunUntil(() => Find<GenericPopup>("WarningPopup(Clone)") != null));
        // The error answer also removes the load popup opened just before.
        Assert.False(popups.IsLoading());
        Assert.Equal("Session outdated", Find<GenericPopup>("WarningPopup(Clone)").title);

        // CloseAllClosable removes the OK popup but must leave the server warning in place.
        popups.CloseAllClosable();
        RunFrames(1);
        Assert.Null(GameObject.Find("OkPopup(Clone)"));
        Assert.NotNull(Find<GenericPopup>("WarningPopup(Clone)"));

        // The callback runs once on the button press, and the popup is gone one frame later.
        popups.ShowOkPopup("Hi", "Text", "Fine", () => ok++);
        Find<GenericPopup>("OkPopup(Clone)").OnButton();
        RunFrames(1);
        Assert.Equal(1, ok);
        Assert.Null(GameObject.Find("OkPopup(Clone)"));
    }

    [Fact]
    public void YesNoAndRatePopupsCallTheChosenButtonsCallback()
    {
        PopupManager popups = Ready();
        string chosen = null;
        popups.ShowYesNoPopup("Forfeit", "Sure?", "Forfeit", "No", () => chosen = "yes", () => chosen = "no");
        // Only the callback for the pressed button runs, and the popup closes.
        Find<YesNoPopup>("YesNoPopup(Clone)").OnNo();
        RunFrames(1);
        Assert.Equal("no", chosen);
        Assert.Null(GameObject.Find("YesNoPopup(Clone)"));

        popups.ShowRateGamePopup("Rate", "Please", "Rate now", "Later", () => chosen = "rate", null);
        // The rate popup reuses the YesNoPopup component under its own prefab name.
        Find<YesNoPopup>("RatePopup(Clone)").OnYes();
        Assert.Equal("rate", chosen);
    }

    [Fact]
    public void ShopListsTheProductsAndAnUnpaidPurchaseFails()
    {
        Ready();
        // CloseAndShowShop destroys the popup and opens the shop, which sets the static shopOpen
        // flag.
        Scenes.Make<NotEnoughHardPopup>("NotEnoughHard", null).CloseAndShowShop();
        RunFrames(1);
        Assert.Null(GameObject.Find("NotEnoughHard"));
        Assert.True(ShopPopup.shopOpen);
        // RemoveEmptyEntries drops the trailing empty piece, so six products give 6.
        Assert.Equal(6, TextOf("m_productsText").Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length);

        // With no store purchase queued, a buy fails at once.
        Find<ShopPopup>("ShopPopup(Clone)").Buy(1);
        Assert.Equal("Purchase failed", TextOf("m_statusText"));
        Find<ShopPopup>("ShopPopup(Clone)").Close();
        RunFrames(1);
        Assert.False(ShopPopup.shopOpen);
    }

    [Fact]
    public void AStorePurchaseWhoseReceiptTheServerRefusesCreditsNothing()
    {
        Ready();
        int hard = PlayerData.hardCurrency;
        PopupManager.Instance.ShowShop();
        // The GUID suffix makes the receipt unique each run. The server refuses it, so the hard
        // balance must be unchanged.
        Unibill.Unibiller.CompleteNextPurchaseForTest("made-up-" + System.Guid.NewGuid());
        Find<ShopPopup>("ShopPopup(Clone)").Buy(2);
        Assert.True(RunUntil(() => TextOf("m_statusText") == "Purchase failed"));
        Assert.Equal(hard, PlayerData.hardCurrency);
    }

    [Fact]
    public void DailyRewardCountsUpAndShowsEachLevelUpInTurn()
    {
        Ready();
        PlayerData.playerLevel = 1;
        // Level 1 with 90 experience. The rewards below are enough to pass two levels, so the
        // counter ends at 3.
        PlayerData.playerExperience = 90;
        GenericPopup levelUp = Scenes.Prefab<GenericPopup>("LevelUp");
        ExperienceCounter counter = Scenes.Make<ExperienceCounter>("Counter", null, "m_levelUpPopupPrefab", levelUp);
        DailyCompletePopup daily = Scenes.Make<DailyCompletePopup>("Daily", null, "m_experienceCounter", counter);
        daily.SetRewards(5, 1200, 250);
        // Soft amounts use a dot as the thousands separator: 1200 shows as "1.200".
        Assert.Equal("1.200", TextOf("m_softCount"));
        Assert.True(RunUntil(() => GameObject.Find("LevelUp(Clone)") != null));
        Assert.True(counter.isDone);
        Assert.Equal("3", TextOf("m_levelText"));
        Assert.Equal("You reached level 2", TextOf("m_messageText"));

        daily.Close();
        RunFrames(1);
        // Level-up popups come one at a time. Only the first is active while the second waits for
        // it to close.
        Assert.Single(Host.AllObjects, g => g.activeInHierarchy && g.name == "LevelUp(Clone)");
        Find<GenericPopup>("LevelUp(Clone)").OnButton();
        RunFrames(1);
        Assert.Equal("You reached level 3", TextOf("m_messageText"));
    }

    [Fact]
    public void HardCurrencyGainShowsTheFlooredAmountAndTimesOut()
    {
        Ready();
        HardCurrencyGainPopup gain = Scenes.Make<HardCurrencyGainPopup>("Gain", null);
        // Setting the amount rounds down for display: 2.9 shows as 2.
        gain.amount = 2.9f;
        Assert.Equal("You got 2 crystals!", TextOf("m_text"));
        // The popup outlives 80 frames and is gone by 100, so its timeout lies between the two.
        RunFrames(80);
        Assert.NotNull(GameObject.Find("Gain"));
        RunFrames(20);
        Assert.Null(GameObject.Find("Gain"));
    }

    [Fact]
    public void LeagueUpHidesShareWithoutFacebookLogin()
    {
        Ready();
        LeagueUp league = Scenes.Make<LeagueUp>("LeagueUp", null);
        Assert.NotNull(GameObject.Find("m_shareButton"));
        // Without a Facebook login, entering a league removes the share button.
        league.EnterLeague("Silver", null, new PlayerData.LeagueData { name = "Silver" });
        Assert.Equal("Silver", TextOf("m_leagueText"));
        Assert.Null(GameObject.Find("m_shareButton"));
    }

    [Fact]
    public void BlueprintUnlockShowsTheBundleSpriteAndKeepsTheNewShip()
    {
        Ready();
        // The blueprint is set through the named field before the popup starts; one frame loads
        // its sprite from the bundle.
        BlueprintUnlockPopup unlock = Scenes.Make<BlueprintUnlockPopup>("Unlock", null, "blueprint", Data.BlueprintDatabase.Instance.GetBlueprint("Scout"));
        RunFrames(1);
        Assert.Equal("Scout", Find<Image>("m_shipimage").sprite.name);
        // The unlock also records the ship's name under the NewShip key in PlayerPrefs.
        Assert.Equal("Scout", PlayerPrefs.GetString("NewShip"));
        unlock.Close();
        RunFrames(1);
        Assert.Null(GameObject.Find("Unlock"));
    }

    [Fact]
    public void CreditsRollAndCloseUnlessStopped()
    {
        Ready();
        Credits rolling = Scenes.Make<Credits>("Rolling", null);
        Credits stopped = Scenes.Make<Credits>("Stopped", null);
        // StartRolling is private, so it is called through reflection and only on the first
        // instance.
        typeof(Credits).GetMethod("StartRolling", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rolling, null);
        Assert.StartsWith("Thanks for playing!", TextOf("m_text"));
        stopped.StopScrolling();
        // After 190 frames the rolling credits have closed themselves; the stopped ones stay.
        RunFrames(190);
        Assert.Null(GameObject.Find("Rolling"));
        Assert.NotNull(GameObject.Find("Stopped"));
    }

    [Fact]
    public void NotEnoughSoftShowsAmountsAndClosesBeforeUsingHard()
    {
        Ready();
        NotEnoughSoftPopup soft = Scenes.Make<NotEnoughSoftPopup>("Soft", null);
        // SetAmounts(300, 15) shows the hard amount as 15.
        soft.SetAmounts(300, 15);
        Assert.Equal("15", TextOf("m_hardText"));
        bool used = false;
        soft.callback = () => used = true;
        // The callback runs before the popup closes; the popup is gone a frame later.
        soft.AcceptAndUseHard();
        RunFrames(1);
        Assert.True(used);
        Assert.Null(GameObject.Find("Soft"));
    }

    [Fact]
    public void ModuleInfoShowsSimpleThenExpertView()
    {
        Ready();
        Scenes.Make<HelpModuleDrag>("HelpModuleDrag", null);
        // Field name and value pairs for Make: the two colours, then each dots list of five fresh
        // Images.
        var fields = new List<object> { "m_weakColor", Color.red, "m_goodColor", Color.white };
        foreach (string dots in new[] { "m_durabilityDots", "m_damageDots", "m_powerDots", "m_powerGenDots" })
        {
            fields.Add(dots);
            fields.Add(Enumerable.Range(0, 5).Select(i => new GameObject("dot").AddComponent<Image>()).ToList());
        }
        ModuleInfoPopup info = Scenes.Make<ModuleInfoPopup>("ModuleInfo", null, fields.ToArray());
        Assert.Null(GameObject.Find("m_techUnlockContainer"));
        ShipBuilding.Modules.Module cannon = Data.ModuleDatabase.Instance.GetModulePrefab("Cannon");
        Assert.NotNull(GameObject.Find("m_hand"));
        info.SetInfo(cannon);
        Assert.Null(GameObject.Find("m_hand"));
        // Cannon rates weak against armor, shown in the weak colour.
        Assert.Equal("Weak", TextOf("m_weaponArmor"));
        Assert.Equal(Color.red, Find<Text>("m_weaponArmor").color);
        Assert.Null(GameObject.Find("m_defenseContainer"));
        var damageDots = (List<Image>)Host.Get(info, "m_damageDots");
        // The dots up to index 2 take the good colour and the rest turn gray, so three of the five
        // are filled.
        Assert.Equal(Color.white, damageDots[2].color);
        Assert.Equal(Color.gray, damageDots[3].color);

        // The expert setting is global and is not reset here.
        Settings.Instance.expertModuleView = true;
        info.SetInfo(cannon);
        Assert.Null(GameObject.Find("m_simpleContainer"));
        Assert.Contains("Damage: 12\nFire Rate: 0.8 shots / second\nFire Cone: 60°\nRange: 30", TextOf("m_expertData"));

        info.ShowPriceMenu();
        info.SetPrice(1500);
        // ShowButtons is private and is reached through reflection. The price shows with the dot
        // separator, 1500 as "1.500".
        typeof(ModuleInfoPopup).GetMethod("ShowButtons", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(info, null);
        Assert.Equal("1.500", TextOf("m_techUnlockPrice"));
        Assert.NotNull(GameObject.Find("m_techYes"));
    }
}
