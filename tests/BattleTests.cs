/*
 * Fights real battles in the running game and checks their endings, rewards, achievements, pause
 * and forfeit handling. StartBattle does the whole setup a player would. It boots from the loading
 * scene, submits a new nickname at the intro, reaches the player menu, asks the server for an
 * opponent and sends StartBattleEvent. It then runs frames until both ships exist, optionally
 * swapping either main ship for a given layout. Each test then runs frames until a result or scene
 * change and reads the outcome from the scene texts, PlayerData, Achievements and private
 * BattleManager fields through Host.Get.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ShipBuilding.Modules;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
    /// <summary>Six cannons in the front row: beats any opponent a new player is given.</summary>
    private const string STRONG = "{\"blueprint\":\"Titan\",\"modules\":[{\"module\":\"Cannon\",\"x\":0,\"y\":0},{\"module\":\"Cannon\",\"x\":1,\"y\":0},"
        + "{\"module\":\"Cannon\",\"x\":2,\"y\":0},{\"module\":\"Cannon\",\"x\":3,\"y\":0},{\"module\":\"Cannon\",\"x\":4,\"y\":0},{\"module\":\"Cannon\",\"x\":5,\"y\":0}]}";

    /// <summary>
    /// Logs a new player in, asks the server for an opponent (another new player's) as RerollManager
    /// does and starts the battle with the given main ship (the slot's own ship when null); runs until
    /// the ships fight.
    /// </summary>
    private static void StartBattle(string main = null, bool practice = false, string enemyMain = null)
    {
        AnotherPlayerInThePool();
        // A first start goes through the intro scene, where a nickname must be given before the
        // player menu opens.
        Host.LoadFirst("LoadShipyard");
        Assert.True(RunUntil(() => Application.loadedLevelName == "IntroScene"));
        // Eight hex characters of a new GUID give each run a different nickname.
        NicknamePrompt.Instance.Submit("Fighter" + System.Guid.NewGuid().ToString("N").Substring(0, 8));
        Settle(() => Application.loadedLevelName == "PlayerMenu");
        string enemy = null;
        EventManager.Attach<ServerManager.EnemyShipLoaded>(e => enemy = e.enemyJSON);
        // The private practice flag is set before the fetch, to match the practice argument passed
        // to FetchBattle.
        Host.Set(BattleManager.Instance, "m_isPracticeMatch", practice);
        ServerManager.Instance.FetchBattle(0, practice);
        Assert.True(RunUntil(() => enemy != null));
        Shipyard.SlotData player = Shipyard.Instance.GetSlotData(0);
        Shipyard.SlotData enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(enemy);
        // A null argument keeps the ship that the slot or the server supplied.
        player.main = main ?? player.main;
        enemyData.main = enemyMain ?? enemyData.main;
        EventManager.Send(new BattleManager.StartBattleEvent { playerData = player, enemyData = enemyData, rerolls = 0 });
        // Two Ship components in the scene mean both sides have spawned and the fight has begun.
        Assert.True(RunUntil(() => Ships().Count == 2));
    }

    private static List<Ship> Ships()
    {
        // The list is rebuilt from the scene on each call, so it counts only the ships present at
        // that moment.
        return Host.AllObjects.Select(g => g.GetComponent<Ship>()).Where(s => s != null).ToList();
    }

    private static bool ResultShown()
    {
        return GameObject.Find("ResultText") != null;
    }

    [Fact]
    public void WinningBattleEndsOnTheEnemyGunsAndPaysTheReward()
    {
        StartBattle(STRONG);
        // Read after the battle starts and before it ends, so the difference is exactly the
        // battle's reward.
        int soft = PlayerData.softCurrency;
        Assert.True(RunUntil(ResultShown, 60f));

        Assert.StartsWith("Victory", TextOf("ResultText"));
        Assert.Equal("Guns destroyed", TextOf("ReasonText"));
        Assert.True(PlayerData.softCurrency > soft);
        // The reward text must show that exact difference.
        Assert.Contains("Soft +" + (PlayerData.softCurrency - soft), TextOf("RewardText"));
        // Reads the private recorder and parses its replay JSON; a true "result" means a win.
        var replay = JsonConvert.DeserializeObject<Dictionary<string, object>>(((BattleRecorder)Host.Get(BattleManager.Instance, "m_recorder")).GetReplay());
        Assert.True((bool)replay["result"]);
        // Json.NET reads whole numbers into an object as Int64, so the value is converted instead
        // of cast to int.
        Assert.True(System.Convert.ToInt32(replay["modulesKilled"]) >= 1);
        Assert.Equal(1, Achievements.Instance.Get("BattlesWon"));
        Assert.Equal(1, Achievements.Instance.Get("WinStreak"));
        // The destroyed-ship count may arrive a few frames after the result, so the test waits for
        // it.
        Assert.True(RunUntil(() => Achievements.Instance.Get("ShipsDestroyed") == 1));
        Assert.Single(Ships());

        // A null method name leaves Commands.Click to press the button itself.
        Commands.Click("OkButton", null, new string[0]);
        Assert.True(RunUntil(() => Application.loadedLevelName == "PlayerMenu"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ArmorLowersEachHit()
    {
        // The enemy's ArmorPlate sits at (1,0), in front of its cannon and in line with the
        // player's single cannon at (1,0).
        StartBattle("{\"blueprint\":\"Scout\",\"modules\":[{\"module\":\"Cannon\",\"x\":1,\"y\":0}]}", false,
            "{\"blueprint\":\"Scout\",\"modules\":[{\"module\":\"ArmorPlate\",\"x\":1,\"y\":0},{\"module\":\"Cannon\",\"x\":1,\"y\":1}]}");
        // modules[0] is the armor plate, because it comes first in the enemy's module list.
        Module plate = Ships().Single(s => s.side == BattleManager.ENEMY_SIDE).modules[0];
        // Stops at the first frame with damage, so the exact comparison below covers a single hit
        // of 12 less the plate's armor.
        Assert.True(RunUntil(() => plate.health < plate.maxHealth));

        Assert.Equal(plate.maxHealth - (12f - plate.armor), plate.health);
        // Some floating damage text must read "7".
        Assert.Contains(Host.AllObjects, g => g.GetComponent<TextMesh>() != null && g.GetComponent<TextMesh>().text == "7");
    }

    [Fact]
    public void EscapeAsksToForfeitAndForfeitLoses()
    {
        StartBattle();
        // Escape opens a yes/no popup. Answering no closes it, and the battle goes on with no
        // result.
        Host.PressKey(KeyCode.Escape);
        RunFrames(1);
        GameObject.Find("YesNoPopup(Clone)").GetComponent<UI.Popup.YesNoPopup>().OnNo();
        RunFrames(1);
        Assert.Null(GameObject.Find("YesNoPopup(Clone)"));
        Assert.False(ResultShown());

        Host.PressKey(KeyCode.Escape);
        RunFrames(1);
        // Confirming turns the battle into a forfeit loss, which resets the win streak.
        GameObject.Find("YesNoPopup(Clone)").GetComponent<UI.Popup.YesNoPopup>().OnYes();
        Assert.True(RunUntil(ResultShown));
        Assert.StartsWith("Defeat", TextOf("ResultText"));
        Assert.Equal("Forfeit", TextOf("ReasonText"));
        Assert.Equal(1, Achievements.Instance.Get("BattlesLost"));
        Assert.Equal(0, Achievements.Instance.Get("WinStreak"));
    }

    [Fact]
    public void AForfeitConfirmedAfterTheEndChangesNothing()
    {
        StartBattle(STRONG);
        Host.PressKey(KeyCode.Escape);
        RunFrames(1);
        // The battle is left to finish while the popup is still open. Only then is the forfeit
        // confirmed, and it must change neither the victory nor the counters.
        Assert.True(RunUntil(() => (bool)Host.Get(BattleManager.Instance, "m_isGameOver"), 60f));
        GameObject.Find("YesNoPopup(Clone)").GetComponent<UI.Popup.YesNoPopup>().OnYes();
        Assert.True(RunUntil(ResultShown));

        Assert.StartsWith("Victory", TextOf("ResultText"));
        Assert.Equal(1, Achievements.Instance.Get("BattlesWon"));
        Assert.Equal(0, Achievements.Instance.Get("BattlesLost"));
    }

    [Fact]
    public void PracticeGoesBackToTheSlotWithoutReward()
    {
        // Practice mode skips the result screen and the reward. The doors are set to reopen slot
        // 0, the slot that was used.
        StartBattle(null, true);
        int soft = PlayerData.softCurrency;
        Assert.True(RunUntil(() => Application.loadedLevelName == "PlayerMenu", 60f));

        Assert.Equal(0, UI.Doors.Instance.slotToOpen);
        Assert.Equal(soft, PlayerData.softCurrency);
        Assert.False(ResultShown());
    }

    [Fact]
    public void PauseStopsEveryShipAndContinueGoesOn()
    {
        StartBattle();
        // Pressing the button through onClick skips the pointer checks.
        GameObject.Find("PauseButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // Positions and hit points of every ship are taken as one string, so any movement or
        // damage during the 120 paused frames shows as a difference.
        string before = string.Join(";", Ships().Select(s => s.transform.position + " " + s.GetHP()));
        RunFrames(120);
        Assert.Equal(before, string.Join(";", Ships().Select(s => s.transform.position + " " + s.GetHP())));

        GameObject.Find("ContinueButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // After Continue the battle must still reach its result.
        Assert.True(RunUntil(ResultShown, 60f));
    }

    [Fact]
    public void ShowListsTheDamageNumbers()
    {
        StartBattle();
        // Waits for a visible damage number, so that Show has a text mesh to list.
        Assert.True(RunUntil(() => Host.AllObjects.Any(g => g.activeInHierarchy && g.GetComponent<TextMesh>() != null && g.GetComponent<TextMesh>().text != ""), 60f));
        var shown = new System.IO.StringWriter();
        System.IO.TextWriter console = System.Console.Out;
        System.Console.SetOut(shown);
        Commands.Show();
        System.Console.SetOut(console);
        // Show prints each text mesh as a textmesh="..." attribute.
        Assert.Contains("textmesh=\"", shown.ToString());
    }
}
