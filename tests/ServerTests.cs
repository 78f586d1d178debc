/*
 * Calls ServerManager's requests against a running GameServer. Checks the events it sends and the
 * state it leaves in PlayerData, Shipyard and Achievements. Start launches the server and loads
 * the game until IntroScene, or until PlayerMenu when a nickname is given. Next waits for a
 * request's event and copies purchase balances into PlayerData. OtherPlayer posts straight to the
 * server over HTTP to create a second, named player. Several tests point m_url at other addresses
 * and set it back before steps that need the main server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UI.Popup;
using UnityEngine;
using Xunit;

/// <summary>ServerManager's requests against the server stand-in, through the game's own callbacks.</summary>
public class ServerTests : GameTest
{
    /// <summary>
    /// The server on port 8891 keeps running after its test, so this static flag makes sure it is
    /// only started once per process.
    /// </summary>
    private static bool ms_emptyServer;
    /// <summary>
    /// Holds the JSON of the last opponent Battle fetched, for checks after the call.
    /// </summary>
    private static string ms_enemy;

    private static ServerManager Server => ServerManager.Instance;

    /// <summary>
    /// "T" plus ten hex digits of a new GUID gives an 11-character name that is new each run.
    /// </summary>
    private static string NewName() => "T" + Guid.NewGuid().ToString("N").Substring(0, 10);

    /// <summary>A new guest (IntroScene); with a nickname, a known player in PlayerMenu.</summary>
    private static void Start(string nickname = null)
    {
        StartServer();
        Host.LoadFirst("LoadShipyard");
        Settle(() => Application.loadedLevelName == "IntroScene");
        if (nickname != null)
        {
            Server.SetNickname(nickname);
            Settle(() => Application.loadedLevelName == "PlayerMenu");
        }
    }

    /// <summary>Runs the action, then frames until its event comes; new balances go to PlayerData as the menus do.</summary>
    private static new T Next<T>(Action action) where T : EventManager.IEvent
    {
        T got = GameTest.Next<T>(action);
        var purchase = got as ServerManager.PurchaseEvent;
        if (purchase != null)
        {
            PlayerData.softCurrency = purchase.newSoftValue;
            PlayerData.hardCurrency = purchase.newHardValue;
        }
        return got;
    }

    private static GenericPopup Popup(string title) =>
        PopupManager.Instance.gameObject.GetComponentsInChildren<GenericPopup>().FirstOrDefault(p => p.title == title);

    /// <summary>
    /// Invokes a non-public instance method of ServerManager by name. A wrong name fails with a
    /// NullReferenceException, and the arguments must match its parameters.
    /// </summary>
    private static void Call(string method, params object[] args) =>
        typeof(ServerManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Server, args);

    /// <summary>Another device's player, signed in with a social id and named, straight on the stand-in.</summary>
    private static void OtherPlayer(string nickname)
    {
        StartServer();
        // The form goes as raw StringContent, and .Result blocks until the answer arrives.
        Func<string, string, string> post = (action, form) => new HttpClient().PostAsync("http://localhost:8888/" + action,
            new StringContent(form)).Result.Content.ReadAsStringAsync().Result;
        // The social id "fb" + nickname serves as both device id and auth token. Friends are
        // looked up later by that same "fb" form.
        var login = Newtonsoft.Json.Linq.JObject.Parse(post("AuthenticationServer", "loginType=facebook&deviceID=fb" + nickname + "&fbAuth=fb" + nickname));
        // The server answers the nickname check with the text "true" when it accepts the name.
        Assert.Equal("true", post("VerifyNickname", "nickname=" + nickname + "&sessionID=" + login["sessionID"]));
    }

    [Fact]
    public void GuestLoginAppliesTheConfigTheNextStartRestoresShipsAndStatsAndAnOlderAppMustUpdate()
    {
        Start(NewName());
        // The slot prices and blueprint costs come from the config the login applied.
        Assert.Equal(new List<int> { 800, 2500, 6000, 15000 }, Settings.Instance.slotPrices);
        Assert.Equal(6000, Data.BlueprintDatabase.Instance.GetBlueprint("Titan").cost);

        Restart();
        // Without the local stats file, the next start has to rebuild ships, durabilities and
        // stats from the server.
        File.Delete(Application.persistentDataPath + "/stats.json");
        Next<ServerManager.TimersLoadedEvent>(() => Host.LoadFirst("LoadShipyard"));
        Assert.Equal("LoadShipyard", Application.loadedLevelName);
        Assert.Contains("Scout", Shipyard.Instance.GetSlotData(0).main);
        Assert.Equal(10, ((Dictionary<int, int>)Host.Get(Shipyard.Instance, "m_durabilities"))[0]);
        Assert.True(RunUntil(() => Application.loadedLevelName == "PlayerMenu"));
        Assert.Equal(4, Achievements.Instance.Get("TechsUnlocked"));
        Assert.Equal(FirstTimeFlow.FlowState.AfterFlow, FirstTimeFlow.Instance.GetCurrentState());

        // An older app version makes the login show the update popup.
        Settings.Instance.applicationVersionHACK = "0.9";
        Server.Login();
        Assert.True(RunUntil(() => Popup("Update Game") != null));
        PlayerData.sessionId = null;
        // Once the update is required, a login without a session creates none, even after thirty
        // frames.
        Server.Login();
        RunFrames(30);
        Assert.Null(PlayerData.sessionId);
    }

    [Fact]
    public void ACancelledSocialLoginFallsBackToGuestAndLogoutGoesToTheIntro()
    {
        bool? social = null;
        Action<ServerManager.FBLoginEvent> handler = e => social = e.success;
        EventManager.Attach(handler);
        // loginType 1 makes the start try the social login. The failure resets it to 0.
        PlayerPrefs.SetInt("loginType", 1);
        Start(NewName());
        EventManager.Detach(handler);
        Assert.False(social);
        Assert.Equal(0, PlayerPrefs.GetInt("loginType"));

        Call("Logout");
        Assert.True(RunUntil(() => Application.loadedLevelName == "IntroScene"));
        // Logging out removes the loginType key entirely, not just its value.
        Assert.False(PlayerPrefs.HasKey("loginType"));
    }

    [Fact]
    public void ATakenNicknameShowsNicknameTakenAndFriendsComeWithTheirRating()
    {
        string taken = NewName();
        OtherPlayer(taken);
        Start();
        NicknamePrompt.Instance.Submit(taken);
        Assert.True(RunUntil(() => TextOf("m_errorText") == "Nickname taken"));

        // One pending friend exists on the server and one does not; only the known one comes back.
        Host.Set(Server, "m_pendingFriends", new List<string> { "fb" + taken, "fbNobody" });
        Server.FetchFriendData();
        Assert.True(RunUntil(() => Server.friendData != null));
        Assert.Equal(taken, Server.friendData.Single().nickname);

        var board = Next<ServerManager.LeaderboardLoadedEvent>(Server.LoadLeaderboard);
        Assert.Contains(board.leaderboard, i => i.name == taken);
    }

    [Fact]
    public void ShipSlotUploadRepairAndSellAnswerBalancesAndWhatWasSpent()
    {
        Start(NewName());
        BattleManager.Instance.enabled = false;
        // A Drone with one cannon. It costs 150, and the new slot costs 800, the first of the slot
        // prices.
        const string drone = "{\"blueprint\":\"Drone\",\"modules\":[{\"module\":\"Cannon\",\"x\":0,\"y\":0}]}";
        var ship = Next<ServerManager.ShipPurchaseEvent>(() => Server.PurchaseShip(drone, 1));
        Assert.Equal(150, ship.softUsed);
        var slot = Next<ServerManager.ShipyardSlotPurchaseEvent>(Server.BuySlot);
        Assert.Equal(800, slot.softUsed);

        // The upload replaces slot 1's ship, and LoadShips reads it back from the server.
        Next<ServerManager.ShipUploadCompleteEvent>(() => Server.UploadShip(drone.Replace("Cannon", "Reactor"), 1, true));
        Next<ServerManager.ShipsLoadedEvent>(Server.LoadShips);
        Assert.Contains("Reactor", Shipyard.Instance.GetSlotData(1).main);

        // Three lost battles with slot 1 wear the ship enough that an instant repair costs 1 hard.
        Battle(1, false);
        Battle(1, false);
        Battle(1, false);
        var repair = Next<ServerManager.ShipRepairedEvent>(() => Server.InstantRepair(1, 1));
        Assert.Equal(1, repair.hardUsed);

        Next<ServerManager.ShipSellEvent>(() => Server.SellShip(1, null));
        Next<ServerManager.ShipsLoadedEvent>(Server.LoadShips);
        Assert.Null(Shipyard.Instance.GetSlotData(1));
        // Selling counts the ShipsSold achievement once.
        Assert.Equal(1, Achievements.Instance.Get("ShipsSold"));
    }

    /// <summary>An opponent for the slot, then the reward for the battle's replay; the opponent stays in ms_enemy.</summary>
    private static ServerManager.BattleRewardEvent Battle(int slot, bool won)
    {
        ms_enemy = Next<ServerManager.EnemyShipLoaded>(() => Server.FetchBattle(slot)).enemyJSON;
        string replay = JsonConvert.SerializeObject(new RecordData { result = won, enemyShip = ms_enemy });
        return Next<ServerManager.BattleRewardEvent>(() => Server.CashRewardForBattle(replay));
    }

    [Fact]
    public void AnEmptyPoolFightsLocalShipsRewardedFromTheReplayThenTechAndFleetBattle()
    {
        if (!ms_emptyServer)
        {
            ms_emptyServer = true;
            MethodInfo main = Assembly.Load("GameServer").EntryPoint;
            // Starts a second server from the GameServer assembly's entry point with port 8891. It
            // is a background thread, so it does not keep the process alive, and the sleep gives
            // it time to start listening.
            new Thread(() => main.Invoke(null, new object[] { new[] { "8891" } })) { IsBackground = true }.Start();
            Thread.Sleep(500);
        }
        Next<ServerManager.UnlockedTechsLoaded>(() => Start());
        // Logging in again on 8891 gives a session from that server before the nickname is set.
        Host.Set(Server, "m_url", "http://localhost:8891");
        string name = NewName(), session = PlayerData.sessionId;
        Server.Login();
        Assert.True(RunUntil(() => PlayerData.sessionId != session));
        Server.SetNickname(name);
        Assert.True(RunUntil(() => Application.loadedLevelName == "PlayerMenu"));
        BattleManager.Instance.enabled = false;

        // the empty-pool code fights a local ship too
        var emptyPool = new HttpListener();
        emptyPool.Prefixes.Add("http://localhost:8892/");
        emptyPool.Start();
        // BeginGetContext is called once, so the listener answers only one request, with the body
        // "2".
        emptyPool.BeginGetContext(r => emptyPool.EndGetContext(r).Response.Close(Encoding.UTF8.GetBytes("2"), false), null);
        Host.Set(Server, "m_url", "http://localhost:8892");
        string local = Next<ServerManager.EnemyShipLoaded>(() => Server.FetchBattle(0)).enemyJSON;
        emptyPool.Stop();
        Host.Set(Server, "m_url", "http://localhost:8891");
        // The fetched ship is one of the EnemyShips texts, and no Synch error popup appears.
        Assert.Contains(local, Resources.LoadAll<TextAsset>("EnemyShips/").Select(t => t.text));
        Assert.Null(Popup("Synch error"));

        // a reroll with no rival in the pool is free, also for the server
        int hard = PlayerData.hardCurrency;
        Next<ServerManager.EnemyShipLoaded>(() => Server.FetchBattle(0, false, true));
        session = PlayerData.sessionId;
        // A new login reads the balance back from the server, so the comparison checks the
        // server's view too.
        Server.Login();
        Assert.True(RunUntil(() => PlayerData.sessionId != session));
        Assert.Equal(hard, PlayerData.hardCurrency);

        // A new player's soft balance here is 1000. Wins pay 90 against the Warden ship and 60
        // otherwise; for example, Warden in one fight of three gives 1000 + 60 + 90 + 60 = 1210.
        int soft = 1000;
        for (int i = 0; i < 3; i++)
        {
            var reward = Battle(0, true);
            Assert.Contains(ms_enemy, Resources.LoadAll<TextAsset>("EnemyShips/").Select(t => t.text));
            Assert.Equal(ms_enemy.Contains("Warden") ? 90 : 60, reward.softGain);
            soft += reward.softGain;
        }
        Assert.True(DailyQuest.dailyComplete);
        // An empty replay is answered with the "Battle registered" popup.
        Server.CashRewardForBattle("{}");
        Assert.True(RunUntil(() => Popup("Battle registered") != null));

        var tech = Next<ServerManager.TechPurchaseEvent>(() => Server.UnlockTech("LaserBeam"));
        // The new balance adds the daily reward and takes LaserBeam's 600.
        Assert.Equal(soft + DailyQuest.rewardSoft - 600, tech.newSoftValue);
        Next<ServerManager.UnlockedTechsLoaded>(Server.LoadUnlockedTechs);
        // Four starting techs plus LaserBeam make 5.
        Assert.Equal(5, Achievements.Instance.Get("TechsUnlocked"));

        var fleetShip = Next<ServerManager.FFAShipPurchaseEvent>(() => Server.PurchaseFFAShip(Shipyard.Instance.GetSlotData(0).main, 0));
        Assert.Equal(500, fleetShip.softUsed);
        Server.EnterFFABattle();
        Assert.True(RunUntil(() => Server.ffaBattleResultsReceived));
        Assert.Equal(name, Server.ffaBattleResultData.replay[0].nickname);
        Assert.Equal(4, Server.ffaBattleResultData.replay.Count);
        // A second fleet battle during the cooldown ends in a Synch error popup.
        Server.EnterFFABattle();
        Assert.True(RunUntil(() => Popup("Synch error") != null));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ErrorCodesShowTheirPopupsAndReloadLogsInAgain()
    {
        Start(NewName());
        // A config hash the server does not match brings the Config update popup.
        Host.Set(Server, "m_configHash", "outdated");
        Server.BuySlot();
        Assert.True(RunUntil(() => Popup("Config update") != null));

        PlayerData.sessionId = "gone";
        Server.LoadLeaderboard();
        Assert.True(RunUntil(() => Popup("Session outdated") != null));
        // The popup's button logs in again, which replaces the session id.
        Popup("Session outdated").OnButton();
        Assert.True(RunUntil(() => PlayerData.sessionId != "gone"));

        // Each error code shows its own popup title.
        foreach (var (code, title) in new[] { ("3", "Unexpected error"), ("14", "Maintenance"), ("15", "Facebook login failed") })
        {
            Call("ParseErrors", code);
            Assert.NotNull(Popup(title));
        }
        PlayerData.sessionId = "gone";
        // Code 17 starts a new login without waiting for a button.
        Call("ParseErrors", "17");
        Assert.True(RunUntil(() => PlayerData.sessionId != "gone"));
    }

    [Fact]
    public void AnUnreachedVerificationQueuesTheReceiptAndTheRefusedRetryKeepsIt()
    {
        Start(NewName());
        // With no server reachable, the verification fails and the receipt is written to the
        // purchase queue file.
        Host.Set(Server, "m_url", "http://localhost:1");
        Unibill.Unibiller.CompleteNextPurchaseForTest("receipt-1");
        Biller.Instance.BuyItem("com.melrenix.stardom.package1");
        Assert.True(RunUntil(() => Popup("Server not reached") != null));
        Assert.Contains("receipt-1", File.ReadAllText(Application.persistentDataPath + "/PurchaseQueue/PurchaseQueue.json"));

        Host.Set(Server, "m_url", "http://localhost:8888");
        // Retrying through the popup reaches the server, which refuses the receipt. The event
        // reports failure with a hard balance of 50, and the receipt stays queued.
        var bought = Next<ServerManager.BundlePurchaseEvent>(Popup("Server not reached").OnButton);
        Assert.False(bought.success);
        Assert.Equal(50, bought.newHardValue);
        Assert.Contains("receipt-1", File.ReadAllText(Application.persistentDataPath + "/PurchaseQueue/PurchaseQueue.json"));
    }
}
