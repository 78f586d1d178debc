using System.Collections.Generic;
using Data;
using OmniataSDK;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Tests the game's rules with no login and no running scene flow: version comparison, leagues and
/// titles, the stored ring of enemy names, levelling, blueprint outlines, event dispatch, duplicate
/// singletons and text conversion. MakeSingletons builds just the objects that PlayerData's rules
/// reach, setting private fields through Scenes.Make. The experience limits it sets drive the
/// levelling numbers. Several tests reset private statics or PlayerPrefs through reflection,
/// because that state outlives a single test.
/// </summary>
public class CoreTests : GameTest
{
    private class TestEvent : EventManager.IEvent
    {
        /// <summary>
        /// Lets the test record which send each handler received.
        /// </summary>
        public int value;
    }

    /// <summary>
    /// The singletons PlayerData's rules reach, without a login.
    /// </summary>
    private static void MakeSingletons()
    {
        Scenes.Make<FirstTimeFlow>("FirstTimeFlow", null);
        // Limits 0, 100 and 200: level 1 needs 100 experience to level up, and level 2 needs 200.
        Scenes.Make<Settings>("Settings", null, "xpLimits", new List<long> { 0, 100, 200 });
        Scenes.Make<Achievements>("Achievements", null);
        Scenes.Make<Shipyard>("Shipyard", null);
        // Keeps the server manager from logging in.
        Scenes.Make<ServerManager>("ServerManager", null, "m_dontLogin", true);
        Scenes.Make<AnalyticsManager>("AnalyticsManager", null, "m_omniataPrefab", Scenes.Prefab<Omniata>("Omniata"));
    }

    [Fact]
    public void UpdateNeededComparesEachPartAsANumber()
    {
        // Each part is compared as a number, so 2 < 10 asks for an update where a string
        // comparison would not. A version with an extra part is newer.
        Assert.True(ConfigLoader.UpdateNeeded("1.2", "1.10"));
        Assert.True(ConfigLoader.UpdateNeeded("1.2", "1.2.1"));
        Assert.False(ConfigLoader.UpdateNeeded("2.0", "1.9"));
        Assert.False(ConfigLoader.UpdateNeeded("1.2.5", "1.2"));
        Assert.False(ConfigLoader.UpdateNeeded("1.0", "1.0"));
    }

    [Fact]
    public void LeaguesAndTitlesTakeTheHighestFloorReached()
    {
        MakeSingletons();
        Assert.Equal("Stone League", PlayerData.GetLeagueForRating(0).name);
        // A negative rating has no league, yet its index falls back to 0. The ninth league has no
        // next league.
        Assert.Equal(2, PlayerData.GetLeagueIndexForRating(100));
        Assert.Equal("Master League", PlayerData.GetLeagueForRating(5000).name);
        Assert.Null(PlayerData.GetLeagueForRating(-5));
        Assert.Equal(0, PlayerData.GetLeagueIndexForRating(-5));
        Assert.Equal("Iron League", PlayerData.GetNextLeague(PlayerData.leagueData[0]).name);
        Assert.Null(PlayerData.GetNextLeague(PlayerData.leagueData[8]));

        PlayerData.playerLevel = 9;
        // The title follows the player level, and level 0 gives "Unknown".
        Assert.Equal("The Mentioned", PlayerData.title);
        PlayerData.playerLevel = 0;
        Assert.Equal("Unknown", PlayerData.title);
    }

    [Fact]
    public void EnemyNamesAreKeptInARingOfFifteen()
    {
        var statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        // The ring lives in private statics that persist between tests, so they are emptied before
        // use.
        typeof(PlayerData).GetField("ms_enemyNames", statics).SetValue(null, new List<string>());
        typeof(PlayerData).GetField("ms_currentIndex", statics).SetValue(null, 0);
        PlayerData.InsertEnemyName("Training Dummy");
        // The training dummy's name is not stored at all.
        Assert.False(PlayerPrefs.HasKey("EnemyNames"));
        for (int i = 0; i < 16; i++)
        {
            // Sixteen names into fifteen places: Rival0 to Rival14 fill indexes 0 to 14, Rival15
            // wraps to index 0, and the next index is 1.
            PlayerData.InsertEnemyName("Rival" + i);
        }
        List<string> names = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString("EnemyNames"));
        Assert.Equal(15, names.Count);
        Assert.Equal("Rival15", names[0]);
        Assert.Equal(1, PlayerPrefs.GetInt("EnemyIndex"));
    }

    [Fact]
    public void AddExperienceLevelsUpOnceAndKeepsTheRemainder()
    {
        MakeSingletons();
        PlayerData.playerLevel = 1;
        PlayerData.playerExperience = 60;
        // 60 + 50 = 110 reaches the 100 limit. The level goes to 2 and 10 is kept, and true
        // reports the level-up.
        Assert.True(PlayerData.AddExperience(50));
        Assert.Equal(2, PlayerData.playerLevel);
        Assert.Equal(10, PlayerData.playerExperience);
        // 10 + 20 = 30 is below level 2's limit of 200, so no level-up.
        Assert.False(PlayerData.AddExperience(20));
        Assert.Equal(30, PlayerData.playerExperience);

        // during the fake flow the level-up goes to the fake level, the real one stays
        FirstTimeFlow.Instance.fakeStatistics = true;
        FirstTimeFlow.Instance.fakeLevel = 2;
        FirstTimeFlow.Instance.fakeExperience = 190;
        // 190 + 20 = 210 passes 200, so the fake level goes to 3 with 10 left over.
        Assert.True(PlayerData.AddExperience(20));
        Assert.Equal(3, FirstTimeFlow.Instance.fakeLevel);
        Assert.Equal(10, FirstTimeFlow.Instance.fakeExperience);
        FirstTimeFlow.Instance.fakeStatistics = false;
        Assert.Equal(2, PlayerData.playerLevel);
        Assert.Equal(30, PlayerData.playerExperience);
    }

    [Fact]
    public void BlueprintOutlineAndMinimumSize()
    {
        Blueprint bp = ScriptableObject.CreateInstance<Blueprint>();
        bp.width = 3;
        bp.height = 2;
        // The grid is stored row by row: the first row is External, Internal, Empty, and the
        // second row is three Engines. The empty corner makes the notch at (2,0) to (3,1) in the
        // outline, and the five filled cells give size 5.
        bp.grid = new[] { ModuleTypes.External, ModuleTypes.Internal, ModuleTypes.Empty, ModuleTypes.Engine, ModuleTypes.Engine, ModuleTypes.Engine };

        Assert.Equal(new List<Vector2> { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(3, 1), new Vector2(3, 2), new Vector2(0, 2), new Vector2(0, 1) }, bp.BuildCollisionPointList());
        Assert.Equal(2, bp.GetMinSize().x);
        Assert.Equal(2, bp.GetMinSize().y);
        Assert.Equal(5, bp.size);
    }

    [Fact]
    public void EventManagerSendsByTypeAndAHandlerMayDetachItself()
    {
        var seen = new List<int>();
        System.Action<TestEvent> once = null;
        // The handler detaches itself during its own call. The other handler must still receive
        // that same send, which gives 1, -1, then -2 only.
        once = e => { seen.Add(e.value); EventManager.Detach(once); };
        System.Action<TestEvent> always = e => seen.Add(-e.value);
        EventManager.Attach(once);
        EventManager.Attach(always);

        EventManager.Send(new TestEvent { value = 1 });
        EventManager.Send(new TestEvent { value = 2 });
        EventManager.Detach(always);
        EventManager.Send(new TestEvent { value = 3 });

        Assert.Equal(new List<int> { 1, -1, -2 }, seen);
    }

    [Fact]
    public void ASecondSingletonIsFlaggedAndDestroyedAndTheFirstIsKept()
    {
        Settings first = Scenes.Make<Settings>("Settings", null);
        // The second instance flags itself destroyed and is gone within a frame. Unity's == then
        // reports it as null, while Instance keeps the first.
        Settings second = Scenes.Make<Settings>("Settings", null);
        RunFrames(1);

        Assert.True((bool)Host.Get(second, "m_isDestroyed"));
        Assert.True(second == null);
        Assert.Same(first, Settings.Instance);

        // After loading another scene with its own singletons, the first Settings must still
        // exist.
        Application.LoadLevel("IntroScene");
        Scenes.Make<FirstTimeFlow>("FirstTimeFlow", null);
        Scenes.Make<Achievements>("Achievements", null);
        Scenes.Make<ServerManager>("ServerManager", null, "m_dontLogin", true);
        RunFrames(1);
        Assert.True(first != null);
    }

    [Fact]
    public void LocalizerReplacesKnownKeysAndKeepsUnknownOnes()
    {
        Localizer localizer = Scenes.Make<Localizer>("Localizer", null);
        // Keys in percent signs are replaced. An unknown key is left as written.
        Assert.Equal("Level 3 - Fighter %NO_SUCH_KEY%", localizer.Convert("%LEVEL% 3 - %CLASS_FIGHTER% %NO_SUCH_KEY%"));
        // A dot goes between every three digits from the right, and a leading minus sign is not
        // counted as a digit.
        Assert.Equal("1.234.567", TextNumberDotDivider.Convert("1234567"));
        Assert.Equal("-12.345", TextNumberDotDivider.Convert("-12345"));
    }
}
