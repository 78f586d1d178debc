/*
 * These tests check the game's service hooks (analytics launch and alias, achievements and stats
 * upload, billing with its receipt queue, local notifications and button sounds) by capturing
 * everything the game prints to the console. The constructor sends Console output to a
 * synchronized in-memory writer, and Log reads it back under the same lock. Count then counts how
 * often a line appears. Relaunch restarts the game on the same device, so a test can check what
 * survives a second start, such as one-time events and data restored from the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Audio;
using Unibill;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Achievements, analytics, billing, notifications and the click sound, read from what the game prints.
/// </summary>
public class ServicesTests : GameTest, IDisposable
{
    /// <summary>
    /// Keeps the real console writer so Dispose can put it back; otherwise later tests would keep
    /// writing into this test's log.
    /// </summary>
    private readonly TextWriter m_console = Console.Out;
    private readonly StringWriter m_log = new StringWriter();
    /// <summary>
    /// The synchronized wrapper lets game code print from any thread while the test reads the log.
    /// </summary>
    private readonly TextWriter m_writer;

    public ServicesTests()
    {
        m_writer = TextWriter.Synchronized(m_log);
        Console.SetOut(m_writer);
    }

    /// <summary>
    /// Restores the console before the rest of the teardown. The call to Dispose() cannot reach
    /// this explicit implementation again, so it runs the other Dispose member.
    /// </summary>
    void IDisposable.Dispose()
    {
        Console.SetOut(m_console);
        Dispose();
    }

    private string Log
    {
        // Locking the synchronized wrapper, which locks on itself for each write, keeps a read
        // from landing in the middle of a write.
        get { lock (m_writer) return m_log.ToString(); }
    }

    private static int Count(string text, string part)
    {
        // Regex.Escape makes the text match literally, so dots and brackets in a log line are not
        // treated as patterns. Overlapping hits are not counted.
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }

    /// <summary>The same device starts the game again: a known player goes straight to PlayerMenu.</summary>
    private static void Relaunch()
    {
        Restart();
        Launch("PlayerMenu");
    }

    [Fact]
    public void LaunchStartsOmniataWithTheDeviceIdSendsTheAliasOnceAndSchedulesComebacks()
    {
        EnterPlayerMenu("Svc");
        // The analytics user id must be the device id, not a player id.
        Assert.Contains("Omniata appDidLaunch: apiKey=YOUR_OMNIATA_API_KEY, userId=" + ServerManager.Instance.GetDeviceID(), Log);
        // TimeSpan formatting: seven days prints as 7.00:00:00.
        Assert.Contains("Notification comeback7 in 7.00:00:00", Log);
        Assert.Same(AnalyticsManager.Instance.transform, OmniataSDK.Omniata.Instance.transform.parent);

        Relaunch();
        // Every start reports a launch, but across two starts the alias is sent only once.
        Assert.Equal(2, Count(Log, "Omniata appDidLaunch"));
        Assert.Equal(1, Count(Log, "Omniata TrackOm om_alias"));
    }

    [Fact]
    public void BuildingAndSellingShipsUnlockOnceSaveUploadAndComeBackAtTheNextLogin()
    {
        EnterPlayerMenu("Svc");
        Achievements.Instance.Set("gender", (int)PlayerData.Genders.Male);
        // Sixty frames of one second each pass before the purchase, which is why the unlock's
        // TimeFromStart must be at least 60.
        RunFrames(60, 1f);
        ServerManager.Instance.PurchaseShip("{\"blueprint\":\"Scout\",\"modules\":[{\"module\":\"Cannon\",\"x\":1,\"y\":0}]}", 1);
        Assert.True(RunUntil(() => Achievements.Instance.IsUnlocked("fsb")));
        Assert.Equal("In with the New", TextOf("m_title"));
        long time = long.Parse(Regex.Match(Log, "AchievementUnlock: TimeFromStart=(\\d+), Achievement=InwiththeNew").Groups[1].Value);
        Assert.True(time >= 60);

        ServerManager.Instance.SellShip(1, null);
        Assert.True(RunUntil(() => Achievements.Instance.IsUnlocked("fss")));
        // A second build event still counts toward ShipsBuilt (1 + 1 = 2) but must not log the
        // achievement again.
        EventManager.Send(new Shipyard.ShipBuiltEvent());
        Assert.Equal(1, Count(Log, "Achievement=InwiththeNew"));
        Assert.Contains("\"ShipsBuilt\":2", File.ReadAllText(Application.persistentDataPath + "/stats.json"));

        // The server's copy wins over the local file at the next login.
        File.Delete(Application.persistentDataPath + "/stats.json");
        // Clearing gender locally means its value after the relaunch can only come from the
        // server's copy.
        PlayerData.gender = PlayerData.Genders.None;
        Relaunch();
        Assert.True(Achievements.Instance.IsUnlocked("fss"));
        Assert.Equal(PlayerData.Genders.Male, PlayerData.gender);
    }

    [Fact]
    public void PurchasesFailUnpaidAndARefusedReceiptIsQueuedAndRetriedAtPlayerMenu()
    {
        EnterPlayerMenu("Svc");
        var events = new List<ServerManager.BundlePurchaseEvent>();
        EventManager.Attach<ServerManager.BundlePurchaseEvent>(events.Add);
        Biller.Instance.BuyItem("com.melrenix.stardom.package1");
        // Without a completed test purchase, the store fails the buy and the player is not
        // charged.
        Assert.False(events[0].success);

        // The server can't check a receipt with the store: it refuses it, and the receipt is queued.
        string queue = Application.persistentDataPath + "/PurchaseQueue/PurchaseQueue.json";
        // A fresh Guid makes each run's receipt unique, so the server cannot recognise it.
        Unibiller.CompleteNextPurchaseForTest("made-up-" + Guid.NewGuid());
        Biller.Instance.BuyItem("com.melrenix.stardom.package2");
        Assert.True(RunUntil(() => File.Exists(queue)));
        // Reloading PlayerMenu starts the retry of the queued receipt, which fails again with no
        // cancel flag and no bundle.
        Application.LoadLevel("PlayerMenu");
        Assert.True(RunUntil(() => events.Exists(e => !e.success && !e.playerCancel && e.bundle == null)));
        Assert.Contains("package2", File.ReadAllText(queue));
        // Hard currency is still the starting 50, so the refused purchase paid nothing.
        Assert.Equal(50, PlayerData.hardCurrency);
        // Detaching keeps this list from collecting events in later tests.
        EventManager.Detach<ServerManager.BundlePurchaseEvent>(events.Add);
    }

    [Fact]
    public void TheIntroButtonPlaysTheClickOrTheInvalidSound()
    {
        Launch("IntroScene");
        RunFrames(1);
        Commands.Click("NicknamePrompt", null, new string[0]);
        // The trailing newline makes sure the plain click sound played, since "m_buttonInvalid"
        // also starts with "m_button".
        Assert.Contains("Audio: m_button" + Environment.NewLine, Log);

        GameObject.Find("NicknamePrompt").GetComponent<Button>().interactable = false;
        RunFrames(1);
        Commands.Click("NicknamePrompt", null, new string[0]);
        Assert.Contains("Audio: m_buttonInvalid", Log);
    }

    [Fact]
    public void TheFleetBattleNotificationComesWhenTheTimerEnds()
    {
        PlayerData.FFATimer = 90;
        Singleton<LocalNotificationWrapper>.Instance.CreateFFANotification();
        // A 90-second timer prints as TimeSpan 00:01:30.
        Assert.Contains("Notification ffa in 00:01:30", Log);
    }
}
