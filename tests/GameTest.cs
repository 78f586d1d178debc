using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine with its own persistent data folder (PlayerPrefs, device
/// id, stats.json); the scenes are those the example builds.
/// </summary>
public abstract class GameTest : IDisposable
{
    private static bool ms_serverStarted;

    protected GameTest()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        Host.ResetPrefs();
        Restart();
        PlayerData.sessionId = null;
        PlayerData.nickname = "default";
        PlayerData.rating = 0;
        DailyQuest.dailyComplete = false;
        PlayerData.FFATimer = 0f;
    }

    public void Dispose()
    {
        Host.Reset();
    }

    /// <summary>
    /// As the program starting again: no objects, and no handlers left in the static events of the game's
    /// EventManager and of the billing SDK (nor a purchase a test armed there); then the scenes.
    /// </summary>
    protected static void Restart()
    {
        Host.Reset();
        foreach (Type type in new[] { typeof(EventManager), typeof(Unibill.Unibiller) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (field.GetValue(null) is System.Collections.IDictionary handlers)
                {
                    handlers.Clear();
                }
                else if (!field.IsInitOnly)
                {
                    field.SetValue(null, null);
                }
            }
        }
        Scenes.Register();
    }

    /// <summary>
    /// Starts the game's server stand-in in this process on port 8888, once for the test run.
    /// </summary>
    protected static void StartServer()
    {
        if (ms_serverStarted)
        {
            return;
        }
        ms_serverStarted = true;
        MethodInfo main = Assembly.Load("GameServer").EntryPoint;
        new Thread(() => main.Invoke(null, new object[] { new string[] { "8888" } })) { IsBackground = true }.Start();
        Thread.Sleep(500);
    }

    /// <summary>
    /// Starts the game from LoadAssets against the server stand-in; runs until the scene is loaded.
    /// </summary>
    protected static void Launch(string scene)
    {
        StartServer();
        Host.LoadFirst("LoadAssets");
        Settle(() => Application.loadedLevelName == scene);
    }

    /// <summary>
    /// Runs frames until the condition holds, then one more (the scene's Start), then until every request sent so
    /// far is answered.
    /// </summary>
    protected static void Settle(Func<bool> condition)
    {
        Assert.True(RunUntil(condition));
        RunFrames(1);
        Assert.True(RunUntil(Answered));
    }

    /// <summary>
    /// True when no request to the server is on its way.
    /// </summary>
    protected static bool Answered()
    {
        return !Host.Coroutines.Exists(routine => routine is BestHTTP.HTTPRequest);
    }

    /// <summary>
    /// A new player, named from the prefix, reaches the shipyard with the starting ship built.
    /// </summary>
    protected static void EnterPlayerMenu(string prefix)
    {
        Launch("IntroScene");
        NicknamePrompt.Instance.Submit(prefix + Guid.NewGuid().ToString("N").Substring(0, 8));
        Settle(() => Application.loadedLevelName == "PlayerMenu" && ShipyardUI.Instance.GetShip(0) != null);
    }

    /// <summary>
    /// Runs the action, then frames until its event comes.
    /// </summary>
    protected static T Next<T>(Action action) where T : EventManager.IEvent
    {
        T got = default(T);
        Action<T> handler = e => got = e;
        EventManager.Attach(handler);
        action();
        Assert.True(RunUntil(() => got != null));
        EventManager.Detach(handler);
        return got;
    }

    /// <summary>
    /// Posts the form straight to the server stand-in; its answer.
    /// </summary>
    protected static string Post(string action, Dictionary<string, string> fields)
    {
        using (var http = new HttpClient())
        {
            return http.PostAsync("http://localhost:8888/" + action, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }
    }

    /// <summary>
    /// Another named player on the server, whose starting ship is in the league pool.
    /// </summary>
    protected static void AnotherPlayerInThePool()
    {
        StartServer();
        string player = Post("AuthenticationServer", new Dictionary<string, string> { { "deviceID", Guid.NewGuid().ToString() }, { "loginType", "guest" } });
        Post("VerifyNickname", new Dictionary<string, string> { { "sessionID", (string)Newtonsoft.Json.Linq.JObject.Parse(player)["sessionID"] }, { "nickname", "Pool" + Guid.NewGuid().ToString("N").Substring(0, 8) } });
    }

    /// <summary>
    /// Runs frames (1/30 s of game time each, in real time for the requests) until the condition
    /// holds; false after the time runs out.
    /// </summary>
    protected static bool RunUntil(Func<bool> condition, float seconds = 15f)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            Host.RunFrame(1f / 30f);
            Thread.Sleep(2);
        }
        return true;
    }

    protected static void RunFrames(int count, float deltaTime = 1f / 30f)
    {
        for (int i = 0; i < count; i++)
        {
            Host.RunFrame(deltaTime);
        }
    }

    /// <summary>
    /// The text of the named active object's Text, or null.
    /// </summary>
    protected static string TextOf(string name)
    {
        GameObject go = GameObject.Find(name);
        return go == null ? null : go.GetComponent<UnityEngine.UI.Text>().text;
    }
}
