/*
 * Drives the PlayerMenu tabs the way a player would. Each test enters the menu through
 * EnterPlayerMenu, presses bar buttons by scene name through Click and reads labels with TextOf.
 * ReachLevelTwo wins five battles against the server, then logs in again so that the level-gated
 * Tech Tree and Fleet tabs open. Tests share the ServerManager singleton and the static
 * PlayerData, so a balance changed by hand is put back before later assertions compare against it.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu bar's tabs, through the buttons the PlayerMenu scene builds.</summary>
public class MenuTabsTests : GameTest
{
    private static ServerManager Server => ServerManager.Instance;

    /// <summary>
    /// Looks the button up with GameObject.Find, so a name missing from the scene throws a
    /// NullReferenceException here. The single frame afterwards lets handlers that act in Update or
    /// coroutines run before the caller asserts.
    /// </summary>
    private static void Click(string name)
    {
        GameObject.Find(name).GetComponent<Button>().OnPointerClick(new PointerEventData());
        RunFrames(1);
    }

    /// <summary>
    /// Five won league battles (at least 10 XP each, and the daily quest's 50) reach level 2;
    /// a new login brings the level.
    /// </summary>
    private static void ReachLevelTwo()
    {
        // BattleManager is switched off for the rest of the test. Nothing in this helper switches
        // it back on, so callers keep it disabled after the helper returns.
        BattleManager.Instance.enabled = false;
        for (int i = 0; i < 5; i++)
        {
            // Each pass fetches an opponent for slot 0 and reports a won battle against exactly
            // that enemy JSON, so the server can match the reward to the fight it handed out.
            string enemy = Next<ServerManager.EnemyShipLoaded>(() => Server.FetchBattle(0)).enemyJSON;
            Next<ServerManager.BattleRewardEvent>(() => Server.CashRewardForBattle(JsonConvert.SerializeObject(new RecordData { result = true, enemyShip = enemy })));
        }
        // The level is only asserted after a new login's UnlockedTechsLoaded event has arrived.
        Next<ServerManager.UnlockedTechsLoaded>(Server.Login);
        Assert.Equal(2, PlayerData.playerLevel);
        // One more frame lets the menus redraw for the new level before callers click gated
        // buttons.
        RunFrames(1);
    }

    [Fact]
    public void EachBarButtonOpensItsTabAndTheInfoTextsHideWithTheContent()
    {
        EnterPlayerMenu("Tabs");
        // Pairs of a bar button and the object its tab shows. The loop steps by two, so the array
        // must keep an even length. ShipyardButton is last, which leaves the shipyard open for the
        // checks after the loop.
        var tabs = new[] { "TechTreeButton", "TechTree", "SocialButton", "Social", "LeaderboardButton", "Leaderboards", "OptionsButton", "Options",
            "FFAButton", "FFA", "ProfileButton", "ProfileNavigation", "ShipyardButton", "ShipyardUI" };
        for (int i = 0; i < tabs.Length; i += 2)
        {
            Click(tabs[i]);
            Assert.NotNull(GameObject.Find(tabs[i + 1]));
            // The pressed button's sprite is swapped to one whose name ends in Active.
            Assert.EndsWith("Active", GameObject.Find(tabs[i]).GetComponent<Image>().sprite.name);
        }

        Assert.True(RunUntil(() => TextOf("m_shipNameText") == "Scout"));
        // Moving FlowState to Build3 hides the ship name and description; one frame lets the panel
        // react.
        Achievements.Instance.Set("FlowState", (int)FirstTimeFlow.FlowState.Build3);
        RunFrames(1);
        Assert.Null(GameObject.Find("m_shipNameText"));
        Assert.Null(GameObject.Find("m_shipDescription"));
    }

    [Fact]
    public void TheTechTreeUnlocksATechFromItsInfoAndTellsWhyItRefusesOthers()
    {
        EnterPlayerMenu("Tabs");
        Click("TechTreeButton");
        Assert.Equal("Energy", TextOf("Energy"));
        Assert.Equal("Cannon - unlocked", GameObject.Find("TechCannon").GetComponentInChildren<Text>().text);
        // Cannon is already unlocked for a new player, so it has no unlock button at all.
        Assert.Null(GameObject.Find("UnlockCannon"));
        Click("UnlockLaserBeam");
        // At level 1 the level rule answers first, before any price check.
        Assert.Equal("LaserBeam needs level 2", TextOf("m_statusText"));

        ReachLevelTwo();
        int soft = PlayerData.softCurrency;
        // 599 is one credit under LaserBeam's price of 600, so the refusal shows the check is
        // strict. The real balance is restored so that soft - 600 below compares against it.
        PlayerData.softCurrency = 599;
        Click("UnlockLaserBeam");
        Assert.Equal("Not enough credits for LaserBeam: 600", TextOf("m_statusText"));
        PlayerData.softCurrency = soft;

        Click("InfoLaserBeam");
        ModuleInfoPopup info = UnityEngine.Object.FindObjectOfType<ModuleInfoPopup>();
        Assert.Equal("A steady beam.", TextOf("m_simpleModuleDescription"));
        Assert.Equal("600", TextOf("m_techUnlockPrice"));
        // Confirms through the info popup's own button. The unlock then waits on the server, so
        // the status text is polled.
        info.techYes.OnPointerClick(new PointerEventData());
        Assert.True(RunUntil(() => TextOf("m_statusText") == "LaserBeam unlocked"));
        Assert.Null(UnityEngine.Object.FindObjectOfType<ModuleInfoPopup>());
        Assert.Equal(soft - 600, PlayerData.softCurrency);
        Assert.Contains("LaserBeam", PlayerData.techUnlocks);
        Assert.Equal("LaserBeam - unlocked", GameObject.Find("TechLaserBeam").GetComponentInChildren<Text>().text);
        Assert.Null(GameObject.Find("UnlockLaserBeam"));

        Click("ShipyardButton");
        // The shipyard's module list ends with the unlocked techs in unlock order, so LaserBeam
        // follows Cannon.
        Assert.EndsWith("Cannon\nLaserBeam\n", TextOf("m_list"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheLeaderboardListsTheRowsAndACancelledSocialLoginKeepsTheGuestSession()
    {
        EnterPlayerMenu("Tabs");
        Click("LeaderboardButton");
        Assert.True(RunUntil(() => TextOf("m_rowsText") != "Loading..."));
        // The rows text ends every entry with a newline, so splitting yields one extra empty
        // piece. For example, 3 entries give 4 pieces, and 4 - 1 = 3.
        Assert.Equal(PlayerData.leaderboard.Count, TextOf("m_rowsText").Split('\n').Length - 1);
        Assert.StartsWith("1. " + PlayerData.leaderboard[0].name + " - " + PlayerData.leaderboard[0].rating + "\n", TextOf("m_rowsText"));

        Click("SocialButton");
        string session = PlayerData.sessionId;
        // The social login reports failure. The fallback then logs in as a guest again, which
        // issues a new session id.
        bool? success = Next<ServerManager.FBLoginEvent>(() => Click("FacebookLogin")).success;
        Assert.False(success);
        Assert.True(RunUntil(() => PlayerData.sessionId != session));
        Assert.Equal("Playing as guest " + PlayerData.nickname, TextOf("m_statusText"));
        // Inviting friends stays disabled while playing as a guest.
        Assert.False(GameObject.Find("InviteFriends").GetComponent<Button>().interactable);
        Assert.Equal("PlayerMenu", Application.loadedLevelName);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OptionsRollTheCreditsAndSwitchTheExpertModuleView()
    {
        EnterPlayerMenu("Tabs");
        Click("OptionsButton");
        Click("ExpertViewButton");
        Assert.True(Settings.Instance.expertModuleView);
        Assert.Equal("Expert module view: on", TextOf("m_expertText"));
        Click("CreditsButton");
        // The credits text comes straight from the credits TextAsset in Resources.
        Assert.Equal(Resources.Load<TextAsset>("credits").text, TextOf("m_text"));
        // The Credits object removes itself after rolling; up to ten seconds are allowed for that.
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<Credits>() == null, 10f));
        // The expert button toggles the setting, so a second press turns it back off.
        Click("ExpertViewButton");
        Assert.False(Settings.Instance.expertModuleView);
    }

    [Fact]
    public void TheFleetTabWaitsForTheLevelThenBuysTwoShipsAndFightsOnce()
    {
        EnterPlayerMenu("Tabs");
        Click("FFAButton");
        // Below level 2 the tab shows only this message and never builds FleetUI.
        Assert.Equal("Fleet battles open at level 2", TextOf("m_text"));
        Assert.Null(GameObject.Find("FleetUI"));

        ReachLevelTwo();
        int soft = PlayerData.softCurrency;
        Assert.Equal("Scout - 500", TextOf("BuyFleetShip0"));
        // With an empty fleet the battle button stays disabled until ships are bought.
        Assert.False(GameObject.Find("EnterFleetBattle").GetComponent<Button>().interactable);
        Click("BuyFleetShip0");
        Assert.True(RunUntil(() => PlayerData.FFAShips.Count == 1));
        Click("BuyFleetShip0");
        Assert.True(RunUntil(() => PlayerData.FFAShips.Count == 2));
        // Each Scout costs 500, so two purchases take 1000 credits.
        Assert.Equal(soft - 1000, PlayerData.softCurrency);
        // One frame lets the fleet text pick up the second ship.
        RunFrames(1);
        Assert.Equal("Fleet: Scout, Scout\nFleet battle ready", TextOf("m_text"));

        long xp = PlayerData.playerExperience;
        int hard = PlayerData.hardCurrency;
        Click("EnterFleetBattle");
        Assert.Equal("Fleet battle in progress...", TextOf("m_resultsText"));
        Assert.True(RunUntil(() => TextOf("m_rewardText") != ""));
        var data = Server.ffaBattleResultData;
        // The first results line names the attacker, the first replay target and how many of its 2
        // ships are alive.
        Assert.StartsWith(PlayerData.nickname + " attacked " + data.replay[0].target + ": " + data.replay[0].ships.Count(s => s.alive) + "/2 ships alive\n", TextOf("m_resultsText"));
        // Four newline-terminated lines of results give 5 pieces when split, hence the minus one.
        Assert.Equal(4, TextOf("m_resultsText").Split('\n').Length - 1);
        long next = Settings.Instance.GetXPRequirementForLevel(3);
        // Experience wraps past the level 3 requirement. For example, with xp 40, a reward of 30
        // and a requirement of 60, 70 ≥ 60 leaves 10; otherwise the sum is kept.
        Assert.Equal(xp + data.xpReward >= next ? xp + data.xpReward - next : xp + data.xpReward, PlayerData.playerExperience);
        Assert.Equal(hard + data.hardReward, PlayerData.hardCurrency);
        // After a fleet battle the cooldown timer is set above 3500, and the countdown text
        // replaces the ready state.
        Assert.True(PlayerData.FFATimer > 3500f);
        Assert.StartsWith("Next fleet battle in ", TextOf("m_cooldownText"));

        Click("FleetBattleBack");
        // Back in the tab, the cooldown line replaces "Fleet battle ready" and entering stays
        // disabled.
        Assert.StartsWith("Fleet: Scout, Scout\nNext fleet battle in ", TextOf("m_text"));
        Assert.False(GameObject.Find("EnterFleetBattle").GetComponent<Button>().interactable);
        Assert.Empty(Host.Errors);
    }
}
