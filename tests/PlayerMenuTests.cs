/*
 * Checks the PlayerMenu scene for a freshly entered player: the shipyard and its power meter, tab
 * switching, empty slots, retention and rate popups, and resuming the app. It works through the
 * singletons the scene creates (PlayerMenu, ShipyardUI, Doors, PowerMeter) and through objects
 * found by name. SpriteOf reads a button's current sprite name, which the tab bar switches between
 * Active and Inactive variants.
 */
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class PlayerMenuTests : GameTest
{
    private static string SpriteOf(string button)
    {
        // Throws if the button is not in the scene or carries no Image.
        return GameObject.Find(button).GetComponent<Image>().sprite.name;
    }

    [Fact]
    public void ShipyardShowsTheStartingShipItsPowerAndOpensTheDoors()
    {
        EnterPlayerMenu("Menu");
        Assert.True(Doors.Instance.IsOpen());
        Assert.Equal("Scout", TextOf("m_shipNameText"));
        // The percentage is generation over use, followed by use/generation. Here 10 / 5 gives
        // 200%, shown as (5/10).
        Assert.Equal("200% (5/10)", TextOf("PowerText"));
        Assert.Equal("ArmorPlate\nReactor\nThruster\nCannon\n", TextOf("m_list"));
        Assert.NotNull(Object.FindObjectOfType<PowerParticle>());
        // The power particles remove themselves; up to ten seconds are allowed for that.
        Assert.True(RunUntil(() => Object.FindObjectOfType<PowerParticle>() == null, 10f));
        Assert.Empty(Host.Errors);

        // with no battle running, Escape in the shipyard asks no forfeit
        Host.PressKey(KeyCode.Escape);
        RunFrames(1);
        Assert.Null(GameObject.Find("YesNoPopup(Clone)"));
    }

    [Fact]
    public void EachTabShowsOnePanelAndEscapeGoesBackToTheShipyard()
    {
        EnterPlayerMenu("Menu");
        PlayerMenu.Instance.GoToProfile();
        // Switching tabs takes two frames before ShipyardUI is gone.
        RunFrames(2);
        Assert.Null(GameObject.Find("ShipyardUI"));
        Assert.Equal("m_profileActive", SpriteOf("ProfileButton"));
        Assert.Equal("m_shipyardInactive", SpriteOf("ShipyardButton"));
        Assert.Equal(PlayerData.nickname, TextOf("m_playerName"));

        GameObject.Find("Profile").GetComponent<Profile>().ChooseGender(PlayerData.Genders.Female);
        // The chosen gender is stored as its enum's int under the "gender" achievement key.
        Assert.Equal((int)PlayerData.Genders.Female, Achievements.Instance.Get("gender"));

        Host.PressKey(KeyCode.Escape);
        // Escape needs three frames to return to the shipyard and swap the sprites back.
        RunFrames(3);
        Assert.NotNull(GameObject.Find("ShipyardUI"));
        Assert.Null(GameObject.Find("ProfileNavigation"));
        Assert.Equal("m_shipyardActive", SpriteOf("ShipyardButton"));
        // The shipyard reloads its ship asynchronously, so slot 0 is polled until it is filled
        // again.
        Assert.True(RunUntil(() => ShipyardUI.Instance.GetShip(0) != null));
    }

    [Fact]
    public void AnEmptySlotOffersTheOpenCategoriesAndOneLeadsToTheBuyUI()
    {
        EnterPlayerMenu("Menu");
        // Slot 1 is empty for a new player, so it shows the placeholder name and 0% power.
        ShipyardUI.Instance.ShowSlot(1);
        Assert.Equal("Empty slot", TextOf("m_shipNameText"));
        Assert.Equal("0%", TextOf("PowerText"));
        Assert.False(GameObject.Find("Frigate").GetComponent<Button>().interactable);
        // A category that is not yet open is non-interactable and labelled "?".
        Assert.Equal("?", GameObject.Find("Frigate").GetComponentInChildren<Text>().text);

        GameObject.Find("Fighter").GetComponent<ShipCategory>().OnClick();
        // Choosing Fighter swaps the categories for the buy UI at Scout's price of 300, once the
        // doors have opened again.
        Assert.True(RunUntil(() => TextOf("BuyText") == "Scout - 300" && Doors.Instance.IsOpen()));
        Assert.True(ShipyardUI.Instance.isBuildDeactive());
        Assert.Null(GameObject.Find("ShipCategories"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OnlyASlotWithAShipGoesToTheRerollScene()
    {
        EnterPlayerMenu("Menu");
        ShipyardUI.Instance.ShowSlot(1);
        // Battle on the empty slot does nothing. Twenty frames later the scene is still
        // PlayerMenu.
        ShipyardUI.Instance.Battle();
        RunFrames(20);
        Assert.Equal("PlayerMenu", Application.loadedLevelName);

        ShipyardUI.Instance.ShowSlot(0);
        // The slot's original data is what BattleManager carries into the reroll scene.
        string ship = ShipyardUI.Instance.GetShip(0).GetOriginalData();
        ShipyardUI.Instance.Battle();
        Assert.True(RunUntil(() => Application.loadedLevelName == "RerollScene"));
        Assert.Equal(ship, BattleManager.Instance.originalData);
    }

    [Fact]
    public void RetentionBattlesMakeOnePopupAndTheRatePopupComesOnceAtLevelNine()
    {
        EnterPlayerMenu("Menu");
        // Three retention battles: two wins and one loss. Every reward counts toward softCount,
        // the loss included: 60 + 40 + 5 = 105.
        ServerManager.Instance.retentionBattles.Add(new RetentionBattleData { result = true, rewardMoney = 60 });
        ServerManager.Instance.retentionBattles.Add(new RetentionBattleData { result = true, rewardMoney = 40 });
        ServerManager.Instance.retentionBattles.Add(new RetentionBattleData { result = false, rewardMoney = 5 });
        // Level 9 brings the rate popup on this load; the next load must not show it again.
        PlayerData.playerLevel = 9;
        Application.LoadLevel("PlayerMenu");
        RunFrames(3);
        RetentionPopup popup = Object.FindObjectOfType<RetentionPopup>();
        Assert.Equal(new long[] { 2, 1, 105 }, new long[] { popup.wins, popup.losses, popup.softCount });
        Assert.NotNull(GameObject.Find("RatePopup(Clone)"));

        // Closing all popups first keeps the earlier popups from being confused with a second rate
        // popup.
        PopupManager.Instance.CloseAllClosable();
        Application.LoadLevel("PlayerMenu");
        RunFrames(3);
        Assert.Null(GameObject.Find("RatePopup(Clone)"));
    }

    [Fact]
    public void ResumingOnAnotherTabLogsInAgainBehindTheDoors()
    {
        EnterPlayerMenu("Menu");
        PlayerMenu.Instance.GoToSocial();
        // A pause message with false is a resume. Away from the shipyard, it closes the doors and
        // reopens them once the new login is done.
        Host.SendApplicationPause(false);
        RunFrames(2);
        Assert.False(Doors.Instance.IsOpen());
        Assert.True(RunUntil(() => Doors.Instance.IsOpen()));
    }

    [Fact]
    public void InfoPanelTapTogglesItsSizeOnlyAfterTheFirstBattleState()
    {
        EnterPlayerMenu("Menu");
        ShipInfoPanel panel = Object.FindObjectOfType<ShipInfoPanel>();
        var rect = (RectTransform)panel.transform;
        panel.OnPointerDown(new PointerEventData());
        // A tap on the panel animates its height between 1304 (expanded) and 121 (collapsed).
        Assert.True(RunUntil(() => rect.sizeDelta.y == 1304f));
        panel.OnPointerDown(new PointerEventData());
        Assert.True(RunUntil(() => rect.sizeDelta.y == 121f));

        Achievements.Instance.Set("FlowState", (int)FirstTimeFlow.FlowState.Build3);
        RunFrames(1);
        // After Build3 a tap no longer expands the panel, and its content object is gone.
        panel.OnPointerDown(new PointerEventData());
        RunFrames(10);
        Assert.Equal(121f, rect.sizeDelta.y);
        Assert.Null(GameObject.Find("m_content"));
    }

    [Fact]
    public void PowerUseAboveGenerationFlashesOnlyWhenTheUseChanges()
    {
        EnterPlayerMenu("Menu");
        Image red = GameObject.Find("m_redBar").GetComponent<Image>();
        // A use of 15 against a generation of 10 gives 10/15, so 67%, and the red bar flashes.
        PowerMeter.Instance.UpdateMeter(10f, 15f, 10f / 15f);
        Assert.Equal("67% (15/10)", TextOf("PowerText"));
        Assert.True(RunUntil(() => red.color.a < 0.5f, 2f));

        PowerMeter.Instance.UpdateMeter(10f, 15f, 10f / 15f);
        // The same values a second time must not restart the flash: alpha stays at 0.9 or above
        // for a whole second.
        Assert.False(RunUntil(() => red.color.a < 0.9f, 1f));
    }
}
