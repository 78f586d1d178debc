/*
 * Covers the reroll scene between the shipyard and a battle. GoToBattle enters PlayerMenu, sets
 * the first-time-flow state and whether ServerManager uses local enemies, subscribes m_starts to
 * StartBattleEvent and asks BattleManager for a battle with slot 0. xUnit creates a new instance
 * per test, so m_starts counts only the battles started in the current test.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RerollTests : GameTest
{
    private readonly List<BattleManager.StartBattleEvent> m_starts = new List<BattleManager.StartBattleEvent>();

    /// <summary>
    /// Logs a new player in through the server and goes to battle with slot 0 once the shipyard shows it.
    /// </summary>
    private void GoToBattle(int flowState = 3, bool practice = false, bool localEnemies = false)
    {
        EnterPlayerMenu("Rival");
        // FlowState 1 fights the fixed rival at once; the default of 3 shows the rival screen.
        Achievements.Instance.Set("FlowState", flowState);
        Host.Set(ServerManager.Instance, "m_useLocalEnemies", localEnemies);
        EventManager.Attach<BattleManager.StartBattleEvent>(m_starts.Add);
        BattleManager.Instance.GoToBattle(0, practice);
    }

    private static bool RivalShown()
    {
        // The rival counts as shown once its name label is non-empty.
        return !string.IsNullOrEmpty(TextOf("m_enemyNameText"));
    }

    private static Button Reroll()
    {
        return GameObject.Find("Reroll").GetComponent<Button>();
    }

    private static string Sprite(string image)
    {
        return GameObject.Find(image).GetComponent<Image>().sprite.name;
    }

    [Fact]
    public void ServerRivalIsShownAndEachRerollPaysAndIsCountedUntilOneFight()
    {
        AnotherPlayerInThePool();
        GoToBattle();
        Assert.True(RunUntil(RivalShown));
        Assert.True(UI.Doors.Instance.IsOpen());
        Assert.Equal("m_iconArmor", Sprite("m_defenseImage"));
        Assert.Equal("Ballistic", TextOf("m_offsenseText"));
        // Rerolling waits until the camera's orthographic size passes 6.39.
        Assert.True(RunUntil(() => GameObject.Find("RerollCamera").GetComponent<Camera>().orthographicSize > 6.39f));
        // The reroll price rises by one each time: 1, then 2. The button is disabled while a
        // reroll is fetched, and hard currency drops by that price.
        for (int price = 1; price <= 2; price++)
        {
            int hard = PlayerData.hardCurrency;
            Assert.Equal(price.ToString(), TextOf("m_rerollCostText"));
            Reroll().onClick.Invoke();
            Assert.False(Reroll().interactable);
            Assert.True(RunUntil(() => Reroll().interactable));
            Assert.Equal(hard - price, PlayerData.hardCurrency);
        }
        Assert.Empty(Host.Errors);
        string rival = TextOf("m_enemyNameText");
        GameObject.Find("Fight").GetComponent<Button>().onClick.Invoke();
        RunFrames(1, 6f);
        Assert.True(RunUntil(() => Application.loadedLevelName == "BattleScene"));
        Assert.Single(m_starts);
        Assert.Equal(rival, m_starts[0].enemyData.playerName);
        // BattleManager counts both rerolls.
        Assert.Equal(2, Host.Get(BattleManager.Instance, "m_rerolls"));
    }

    [Fact]
    public void TooLittleHardCurrencyKeepsTheRerollOffAndTheRival()
    {
        AnotherPlayerInThePool();
        GoToBattle();
        Assert.True(RunUntil(RivalShown));
        string rival = TextOf("m_enemyNameText");
        // With no hard currency the button turns non-interactable within a frame.
        PlayerData.hardCurrency = 0;
        RunFrames(1);
        Assert.False(Reroll().interactable);
        // Calling Reroll directly also does nothing: no loading graphic appears and the rival
        // stays.
        GameObject.Find("Reroll").GetComponent<RerollButton>().Reroll();
        RunFrames(3);
        Assert.Equal(rival, TextOf("m_enemyNameText"));
        Assert.Null(GameObject.Find("m_loadingGraphic"));
    }

    [Fact]
    public void LocalEnemyIsShownWithItsIconsAndTheCountdownStartsTheBattle()
    {
        GoToBattle(localEnemies: true);
        Assert.True(RunUntil(RivalShown));
        // Raider: one laser and one cannon (energy first on ties), one armor; Sentinel: missile and
        // cannon (missile before ballistic), two armor against one shield counted six times.
        bool raider = TextOf("m_enemyNameText") == "Challenger Vex";
        Assert.True(raider || TextOf("m_enemyNameText") == "Challenger Orin");
        Assert.Equal(raider ? "Armor" : "Shield", TextOf("m_defenseText"));
        Assert.Equal(raider ? "m_iconEnergy" : "m_iconMissile", Sprite("m_offenseImage"));
        // Local enemies cost nothing to reroll.
        Assert.Equal("0", TextOf("m_rerollCostText"));
        RunFrames(30);
        // Thirty frames into the countdown, the fill lies between 0.7 and 0.85 and no battle has
        // started yet.
        Assert.InRange(GameObject.Find("m_timerProgressImage").GetComponent<Image>().fillAmount, 0.7f, 0.85f);
        Assert.Empty(m_starts);
        Assert.True(RunUntil(() => m_starts.Count > 0));
        // The countdown starts exactly one battle, even thirty frames after it runs out.
        RunFrames(30);
        Assert.Single(m_starts);
    }

    [Fact]
    public void SupportShipModulesCountOncePerSupportSlot()
    {
        GoToBattle();
        Assert.True(RunUntil(() => Application.loadedLevelName == "RerollScene"));
        RunFrames(1);
        // The fetch is pending; this answer comes first. Bastion has two support slots, so the
        // drone's missile pod counts twice against the main ship's laser.
        EventManager.Send(new ServerManager.EnemyShipLoaded
        {
            enemyJSON = "{\"main\":\"{\\\"blueprint\\\":\\\"Bastion\\\",\\\"modules\\\":[{\\\"module\\\":\\\"LaserBeam\\\",\\\"x\\\":2,\\\"y\\\":0}]}\"," +
                "\"support\":\"{\\\"blueprint\\\":\\\"Drone\\\",\\\"modules\\\":[{\\\"module\\\":\\\"MissilePod\\\",\\\"x\\\":0,\\\"y\\\":0}]}\",\"playerName\":\"Mara\"}",
            rerollPrice = 2
        });
        // The name is taken from the JSON's playerName.
        Assert.Equal("Mara", TextOf("m_enemyNameText"));
        Assert.Equal("Missile", TextOf("m_offsenseText"));
    }

    [Fact]
    public void AFailedFetchGoesBackToTheShipyard()
    {
        EnterPlayerMenu("Rival");
        // An address with no server makes the fetch fail with a warning.
        Host.Set(ServerManager.Instance, "m_url", "http://localhost:1");
        BattleManager.Instance.GoToBattle(0);
        Assert.True(RunUntil(() => GameObject.Find("WarningPopup(Clone)") != null));
        // The main server is restored before the way back, so later requests succeed.
        Host.Set(ServerManager.Instance, "m_url", "http://localhost:8888");
        Assert.True(RunUntil(() => Application.loadedLevelName == "PlayerMenu"));
    }

    [Fact]
    public void BeforeTheFirstBattleTheFixedRivalIsFoughtAtOnce()
    {
        GoToBattle(flowState: 1);
        Assert.True(RunUntil(() => m_starts.Count > 0));
        Assert.Equal("Training Drone", m_starts[0].enemyData.playerName);
        // At flow state 1 the rival screen is never filled.
        Assert.False(RivalShown());
        Assert.True(RunUntil(() => Application.loadedLevelName == "BattleScene"));
        Assert.Single(m_starts);
    }

    [Fact]
    public void PracticeMatchSkipsTheDoorsAndTheCountdown()
    {
        GoToBattle(practice: true);
        Assert.True(RunUntil(() => m_starts.Count > 0));
        Assert.NotNull(m_starts[0].enemyData);
        // A practice match starts without opening the doors.
        Assert.False(UI.Doors.Instance.IsOpen());
    }
}
