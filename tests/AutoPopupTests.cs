/*
 * Drives the running game through the test host to check the popups that game events open, the
 * stats that survive a restart, and the sound each scene button plays. Win asks the server for an
 * opponent through an EnemyShipLoaded event and fights it with the six-cannon ship until the
 * result text shows. BackToTheMenu waits for the result's OK button to become usable, presses it
 * and waits for the player menu. Both helpers change the static game state that the assertions
 * then read: PlayerData, DailyQuest, Achievements and the scene objects. One test compares the
 * client's figures with the authentication server's reply, and another captures console output to
 * read the logged audio events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The popups the game opens from its own events, the stats kept across a restart and the click
/// sound of the scenes' buttons.
/// </summary>
public class AutoPopupTests : GameTest
{
    /// <summary>Six cannons in the front row: beats any opponent a new player is given.</summary>
    private const string STRONG = "{\"blueprint\":\"Titan\",\"modules\":[{\"module\":\"Cannon\",\"x\":0,\"y\":0},{\"module\":\"Cannon\",\"x\":1,\"y\":0},"
        + "{\"module\":\"Cannon\",\"x\":2,\"y\":0},{\"module\":\"Cannon\",\"x\":3,\"y\":0},{\"module\":\"Cannon\",\"x\":4,\"y\":0},{\"module\":\"Cannon\",\"x\":5,\"y\":0}]}";

    /// <summary>
    /// Asks the server for an opponent as RerollManager does and fights it with the strong ship
    /// until the result shows.
    /// </summary>
    private static void Win()
    {
        string enemy = null;
        // Kept in a local so that the same delegate instance can be detached after the fetch; a
        // second lambda would not match it.
        Action<ServerManager.EnemyShipLoaded> found = e => enemy = e.enemyJSON;
        EventManager.Attach(found);
        // Slot 0 and not a practice match. The reply comes back later as an event, so the test
        // runs frames until the handler has stored the JSON.
        ServerManager.Instance.FetchBattle(0, false);
        Assert.True(RunUntil(() => enemy != null));
        EventManager.Detach(found);
        Shipyard.SlotData player = Shipyard.Instance.GetSlotData(0);
        // Only the main ship of the player's slot is swapped for the strong layout, so the rest of
        // the slot stays as the server gave it.
        player.main = STRONG;
        EventManager.Send(new BattleManager.StartBattleEvent { playerData = player, enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(enemy) });
        // The longer limit allows for a whole battle to play out before the result screen appears.
        Assert.True(RunUntil(() => GameObject.Find("ResultText") != null, 60f));
        Assert.StartsWith("Victory", TextOf("ResultText"));
    }

    private static string TextIn(string popup, string text)
    {
        // Several Text children sit under one popup, so the wanted one is picked by name. If
        // either the popup or the child is missing, the lookup throws instead of returning an
        // empty string.
        return Array.Find(GameObject.Find(popup).GetComponentsInChildren<Text>(), t => t.name == text).text;
    }

    private static Button Ok()
    {
        return GameObject.Find("OkButton").GetComponent<Button>();
    }

    private static void BackToTheMenu()
    {
        // The OK button starts out not interactable while the result plays out, so pressing it too
        // early would be lost.
        Assert.True(RunUntil(() => Ok().interactable));
        // Invoking onClick directly skips the interactable check that a pointer click makes.
        Ok().onClick.Invoke();
        Assert.True(RunUntil(() => Application.loadedLevelName == "PlayerMenu" && UI.PlayerMenu.Instance != null));
        // Two more frames let the menu finish starting up and open any pending popups before the
        // next assertion.
        RunFrames(2);
    }

    [Fact]
    public void ThreeWinsEnterTheIronLeagueAndTheMenuShowsTheDailyRewardsAsTheServerCountsThem()
    {
        // Puts an opponent in the pool so that FetchBattle has someone to return.
        AnotherPlayerInThePool();
        EnterPlayerMenu("Auto");
        RunFrames(2);
        for (int i = 0; i < 3; i++)
        {
            int rating = PlayerData.rating;
            Win();
            // The check runs only on the win that takes the rating past 25, so it does not depend
            // on how much rating each win gives.
            if (rating < 25 && PlayerData.rating >= 25)
            {
                Assert.Equal("Iron League", TextOf("m_leagueText"));
                Assert.True(Achievements.Instance.IsUnlocked("lei"));
            }
            // The first two wins must not complete the daily quest. Only after the third is the
            // flag set and the popup due.
            if (i < 2)
            {
                Assert.Null(GameObject.Find("DailyCompletePopup(Clone)"));
                BackToTheMenu();
            }
        }
        Assert.True(Achievements.Instance.IsUnlocked("lei"));
        Assert.True(DailyQuest.dailyComplete);
        // The currency is read before the menu opens, because the menu is where the 250 daily
        // reward gets paid.
        int soft = PlayerData.softCurrency;
        BackToTheMenu();

        Assert.NotNull(GameObject.Find("DailyCompletePopup(Clone)"));
        Assert.Equal("250", TextOf("m_softCount"));
        Assert.Equal("You got 5 crystals!", TextIn("HardCurrencyGainPopup(Clone)", "m_text"));
        // Showing the popup clears the daily flag, so the reward is paid once.
        Assert.False(DailyQuest.dailyComplete);
        Assert.Equal(soft + 250, PlayerData.softCurrency);
        // A guest login with this device's ID returns the server's record of the player, which
        // must match what the client shows.
        var server = JObject.Parse(Post("AuthenticationServer", new Dictionary<string, string> { { "deviceID", ServerManager.Instance.GetDeviceID() }, { "loginType", "guest" } }));
        Assert.Equal((int)server["level"], PlayerData.playerLevel);
        Assert.Equal((long)server["exp"], PlayerData.playerExperience);
        Assert.Equal((int)server["hardCurrency"], PlayerData.hardCurrency);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ALevelUpShowsTheUnlockedBlueprintAndTheResultClosesAfterIt()
    {
        AnotherPlayerInThePool();
        EnterPlayerMenu("Auto");
        RunFrames(2);
        // With 199 experience at level 2, the win's experience is enough to reach level 3, which
        // the test asserts below.
        PlayerData.playerLevel = 2;
        PlayerData.playerExperience = 199;
        Win();
        Assert.Equal(3, PlayerData.playerLevel);
        RunFrames(1);
        Assert.Equal("Bastion", TextIn("BlueprintUnlockPopup(Clone)", "m_shipnameText"));
        // Even after 90 frames the OK button stays locked while the unlock popup is open. Closing
        // the popup is what lets the result close.
        RunFrames(90);
        Assert.False(Ok().interactable);
        Commands.Click("BlueprintUnlockPopup(Clone)", "Close", new string[0]);
        BackToTheMenu();
        Assert.Null(GameObject.Find("BlueprintUnlockPopup(Clone)"));
    }

    [Fact]
    public void AVerifiedBundlePurchaseShowsTheCrystalsGained()
    {
        EnterPlayerMenu("Auto");
        RunFrames(2);
        int hard = PlayerData.hardCurrency;
        UI.Popup.PopupManager.Instance.ShowShop();
        // Sent as if the server had verified a purchase. The new hard value is 105 above the
        // current one, and the popup reports that difference.
        EventManager.Send(new ServerManager.BundlePurchaseEvent { success = true, newHardValue = hard + 105, newSoftValue = PlayerData.softCurrency, bundle = "com.melrenix.stardom.package2" });
        Assert.Equal("You got 105 crystals!", TextIn("HardCurrencyGainPopup(Clone)", "m_text"));
        Assert.Equal(hard + 105, PlayerData.hardCurrency);
    }

    [Fact]
    public void ALossSinceTheLastUploadComesBackAfterARestartAndIsUploaded()
    {
        EnterPlayerMenu("Auto");
        RunFrames(2);
        // The loss is recorded before any restart, so both starts must find it.
        EventManager.Send(new BattleManager.BattleLostEvent());
        for (int restart = 0; restart < 2; restart++)
        {
            // The first pass can read the local stats file. After it is deleted, the second pass
            // shows that the server also kept the loss.
            Restart();
            Launch("PlayerMenu");
            UI.PlayerMenu.Instance.GoToProfile();
            GameObject.Find("ProfileNavigation").GetComponent<UI.ProfileNavigation>().GoToStats();
            Assert.Contains("Defeats: 1", GameObject.Find("ProfileStats").GetComponentInChildren<Text>().text);
            // The second start has only the server's copy.
            File.Delete(Application.persistentDataPath + "/stats.json");
        }
    }

    [Fact]
    public void EveryButtonOfTheScenesPlaysTheClickOrTheInvalidSound()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        // The synchronized wrapper puts every write, from any thread, through one lock on the same
        // log.
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            EnterPlayerMenu("Auto");
            RunFrames(2);
            // Every object holding a Button must also carry the audio trigger.
            Assert.All(Host.AllObjects.FindAll(g => g.GetComponent<Button>() != null), g => Assert.NotNull(g.GetComponent<Audio.AudioEventTrigger>()));
            Commands.Click("ProfileButton", "GoToProfile", new string[0]);
            // The trailing newline keeps this match from also accepting "m_buttonInvalid".
            Assert.Contains("Audio: m_button" + Environment.NewLine, log.ToString());
            // With the button made non-interactable, the click through Commands must play the
            // invalid sound instead.
            GameObject.Find("ShipyardButton").GetComponent<Button>().interactable = false;
            RunFrames(1);
            Commands.Click("ShipyardButton", "GoToShipyard", new string[0]);
            Assert.Contains("Audio: m_buttonInvalid", log.ToString());
        }
        finally
        {
            // Restores the real console even when an assertion throws.
            Console.SetOut(console);
        }
    }
}
