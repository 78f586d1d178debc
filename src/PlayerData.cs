/*
 * Holds the player's state in static fields shared across the game: currencies, level, experience,
 * rating, league and title tables, unlocks and enemy names. Reads of level, experience and
 * currencies go through FirstTimeFlow, which substitutes fake values while its fakeStatistics flag
 * is set; writes to level and experience follow the same switch, but currency writes don't. The
 * league and title tables are in ascending order and are scanned from the top to find the highest
 * entry a rating or level reaches. Enemy names form a ring of up to 15 entries, kept in
 * PlayerPrefs and loaded lazily. AddExperience levels up against Settings' XP requirement and
 * reports to AnalyticsManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Debug = System.Diagnostics.Debug;

public class PlayerData
{
    public static string sessionId = null;
    /// <summary>
    /// These are the real backing values. While fakeStatistics is set, the matching properties
    /// return FirstTimeFlow's fake values instead.
    /// </summary>
    private static int m_softCurrency;
    private static int m_hardCurrency;
    private static int m_playerLevel;
    private static long m_playerExperience;
    public static List<LeaderBoardItem> leaderboard;
    public static int rating;
    public static int wins;
    public static int losses;
    public class LeaderBoardItem
    {
        public int rank;
        public int rating;
        public string name;
    }
    public class LeagueData
    {
        public int minRating;
        public float damageAndHealthBonus;
        public string name;
        public bool canLosePoints;
        public string achievementName;
        public string shareImageUrl;
    }
    public class TitleData
    {
        public int minLevel;
        public string title;
    }
    public enum Genders
    {
        None = 0,
        Male,
        Female
    }
    /// <summary>
    /// Ordered by ascending minRating. The lookups below scan from the end and return the highest
    /// league a rating reaches, so new entries must keep this order. Because the first league's
    /// minRating is -1, every rating from -1 upward lands in some league.
    /// </summary>
    public static readonly List<LeagueData> leagueData = new List<LeagueData>()
    {
        new LeagueData(){minRating = -1, damageAndHealthBonus = 0.05f, name="Stone League", canLosePoints=false, achievementName = "les", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_stone_158x158.png"  },
        new LeagueData(){minRating = 25, damageAndHealthBonus = 0.03f, name="Iron League", canLosePoints=false, achievementName = "lei", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_iron_158x158.png"  },
        new LeagueData(){minRating = 100, damageAndHealthBonus = 0.015f, name="Bronze League", canLosePoints=false, achievementName = "leb", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_bronze_158x158.png"  },
        new LeagueData(){minRating = 250, damageAndHealthBonus = 0.005f, name="Silver League", canLosePoints=false, achievementName = "les", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_silver_158x158.png"  },
        new LeagueData(){minRating = 450, damageAndHealthBonus = 0.0f, name="Gold League", canLosePoints=false, achievementName = "leg", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_gold_158x158.png"   },
        new LeagueData(){minRating = 650, damageAndHealthBonus = 0.0f, name="Platinum League", canLosePoints=false, achievementName = "lep", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_platinum_158x158.png"  },
        new LeagueData(){minRating = 850, damageAndHealthBonus = 0.0f, name="Diamond League", canLosePoints=true, achievementName = "led", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_diamond_158x158.png"    },
        new LeagueData(){minRating = 925, damageAndHealthBonus = 0.0f, name="Champion League", canLosePoints=true, achievementName = "lec", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_champion_158x158.png"   },
        new LeagueData(){minRating = 1000, damageAndHealthBonus = 0.0f, name="Master League", canLosePoints=true, achievementName = "lem", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_master_158x158.png"    },
   
    };

    /// <summary>
    /// Ordered by ascending minLevel. title scans from the end, so each level gets the highest
    /// title whose minLevel it reaches.
    /// </summary>
    public static readonly List<TitleData> titleData = new List<TitleData>
    {
        new TitleData() {minLevel=1, title="The Newblood"},
        new TitleData() {minLevel=5, title="The Upstart"},
        new TitleData() {minLevel=8, title="The Mentioned"},
        new TitleData() {minLevel=11, title="The Recognized"},
        new TitleData() {minLevel=14, title="The Competent"},
        new TitleData() {minLevel=17, title="The Respected"},
        new TitleData() {minLevel=20, title="The Noteworthy"},
        new TitleData() {minLevel=23, title="The Prominent"},
        new TitleData() {minLevel=26, title="The Renowned"},
        new TitleData() {minLevel=29, title="The Notorious"},
        new TitleData() {minLevel=32, title="The Acclaimed"},
        new TitleData() {minLevel=35, title="The Honored"},
        new TitleData() {minLevel=38, title="The Remarkable"},
        new TitleData() {minLevel=41, title="The Eminent"},
        new TitleData() {minLevel=44, title="The Glorious"},
        new TitleData() {minLevel=47, title="The Exalted"},
        new TitleData() {minLevel=50, title="The Legendary"},
    };


    /// <summary>
    /// Current experience divided by the requirement for the next level; for example, 30 of 120
    /// gives 0.25. A requirement of 0 makes the float division give Infinity, or NaN when
    /// experience is also 0.
    /// </summary>
    public static float experiencePercentageToNextLevel
    {
        get
        {
            long requirement = Settings.Instance.GetXPRequirementForLevel(playerLevel + 1);
            return (float)playerExperience / (float)requirement;
        }
    }


    /// <summary>
    /// Example: at level 12 the scan from the top first passes minLevel 11 and returns "The
    /// Recognized". Levels below 1 match no entry and get "Unknown".
    /// </summary>
    public static string title
    {
        get
        {
            for(int i = titleData.Count-1; i >= 0; i--)
            {
                if (titleData[i].minLevel <= playerLevel)
                {
                    return titleData[i].title;
                }
            }

            return "Unknown";
        }
    }

    #region Public data
    public static string nickname = "default";
    #endregion

    /// <summary>
    /// Names of the modules the player has unlocked. ModuleDatabase.HasNewTechAvailable checks
    /// module names against this list.
    /// </summary>
    public static List<string> techUnlocks = new List<string>();

    #region Enemy names
    /// <summary>
    /// Ring of remembered enemy names, stored in PlayerPrefs. It stays empty until first used and
    /// is then loaded lazily.
    /// </summary>
    private static List<string> ms_enemyNames = new List<string>();
    /// <summary>
    /// The next slot InsertEnemyName will write; it wraps from 15 back to 0.
    /// </summary>
    private static int ms_currentIndex = 0;

    #endregion

    /// <summary>
    /// While fakeStatistics is set, both reads and writes go to FirstTimeFlow's fakeExperience, and
    /// m_playerExperience is left untouched.
    /// </summary>
    public static long playerExperience
    {
        get { return BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics ? BehaviourSingleton<FirstTimeFlow>.Instance.fakeExperience : m_playerExperience; }
        set
        {
            if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
            {
                BehaviourSingleton<FirstTimeFlow>.Instance.fakeExperience = value;
                return;
            }

            m_playerExperience = value;
        }
    }
    public static int softCurrency
    {
        get { return BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics ? BehaviourSingleton<FirstTimeFlow>.Instance.fakeSoft : m_softCurrency; }
        // Unlike experience and level, this setter always writes the real field. While
        // fakeStatistics is set, a write here doesn't show through the getter until the flag
        // clears.
        set { m_softCurrency = value; }
    }
    public static int hardCurrency
    {
        get { return BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics ? BehaviourSingleton<FirstTimeFlow>.Instance.fakeHard : m_hardCurrency; }
        set { m_hardCurrency = value; }
    }
    /// <summary>
    /// Takes a purchase's new balances (the server's) and reports what it used; for every
    /// listener of a PurchaseEvent that spends, as ShopPopup takes a bundle's balances.
    /// </summary>
    public static void ApplyPurchase(ServerManager.PurchaseEvent e, string type, string item = null)
    {
        // A failed purchase changes nothing and tracks nothing. On success the balances are
        // replaced by the event's values rather than adjusted, and hardUsed and softUsed go only
        // to analytics.
        if (e.success)
        {
            softCurrency = e.newSoftValue;
            hardCurrency = e.newHardValue;
            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse(type, e.hardUsed, e.softUsed, item);
        }
    }
    public static int playerLevel
    {
        get { return BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics ? BehaviourSingleton<FirstTimeFlow>.Instance.fakeLevel : m_playerLevel; }
        set
        {
            // As with experience, a level reached during the fake flow goes to the fake value.
            if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
            {
                BehaviourSingleton<FirstTimeFlow>.Instance.fakeLevel = value;
                return;
            }

            m_playerLevel = value;
        }
    }

    /// <summary>
    /// Returns a random remembered name, loading the list first if it is empty. Unity's int
    /// Random.Range excludes its upper bound, so the index is always within the list.
    /// </summary>
    public static string GetEnemyName()
    {
        if (ms_enemyNames.Count == 0)
            InstansiateEnemyNames();
        return ms_enemyNames[UnityEngine.Random.Range(0, ms_enemyNames.Count)];
    }

    /// <summary>
    /// Loads the saved names and next index if they exist. Otherwise it starts from five built-in
    /// names with the index at 0, so the first insertions overwrite those.
    /// </summary>
    private static void InstansiateEnemyNames()
    {
        if (PlayerPrefs.HasKey("EnemyNames"))
        {
            ms_enemyNames = JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString("EnemyNames"));
            ms_currentIndex = PlayerPrefs.GetInt("EnemyIndex");
        }
        else
        {
            ms_enemyNames = new List<string>() { "Pilot Kestrel", "Pilot Heron", "Pilot Falcon", "Pilot Osprey", "Pilot Condor" };
        }
    }

    public static void InsertEnemyName(string name)
    {
        // Names containing these words (matched case-sensitively) are never remembered, and
        // neither are names already in the list. In both cases the index does not advance.
        if (name.Contains("default") || name.Contains("Training") || name.Contains("Challenger")) return;
        if (ms_enemyNames.Count == 0)
            InstansiateEnemyNames();
        if (ms_enemyNames.Contains(name)) return;
        // The list grows by appending until the index reaches its end, then overwrites in place.
        // Trace from the five built-in names: inserts one to five replace them, inserts six to
        // fifteen append up to 15 entries, and the index then wraps to 0 so the sixteenth insert
        // replaces the oldest.
        if (ms_currentIndex >= ms_enemyNames.Count)
        {
            ms_enemyNames.Add(name);
        }
        else
        {
            ms_enemyNames[ms_currentIndex] = name;
        }

        ms_currentIndex++;
        if (ms_currentIndex >= 15)
            ms_currentIndex = 0;
        // Both the index and the whole list are saved on every insert, so the ring survives
        // restarts.
        PlayerPrefs.SetInt("EnemyIndex", ms_currentIndex);
        PlayerPrefs.SetString("EnemyNames", JsonConvert.SerializeObject(ms_enemyNames));
    }

    /// <summary>
    /// Scans from the top league down and returns the first index whose minRating the rating
    /// reaches; for example, 300 stops at Silver (250) and returns 3. A rating below -1 reaches no
    /// league and returns 0, the same index as Stone.
    /// </summary>
    public static int GetLeagueIndexForRating(int r)
    {
        for (int i = leagueData.Count - 1; i >= 0; i--)
        {
            LeagueData data = leagueData[i];
            if (data.minRating <= r)
            {
                return i;
            }

        }
        return 0;
    }

    /// <summary>
    /// Runs the same scan as GetLeagueIndexForRating but returns the entry itself. For a rating
    /// below -1 it returns null rather than the first league.
    /// </summary>
    public static LeagueData GetLeagueForRating(int r)
    {
        for(int i = leagueData.Count-1; i>=0; i--)
        {
            LeagueData data = leagueData[i];
            if(data.minRating <= r)
            {
                return data;
            }

        }
        return null;
    }


    /// <summary>
    /// Returns the entry after the given one, or null after the last. For a league not in the
    /// table, including null, IndexOf gives -1, so i becomes 0 and the first league is returned.
    /// </summary>
    public static LeagueData GetNextLeague(LeagueData league)
    {
        int i = leagueData.IndexOf(league) + 1;
        if (i >= 0 && i < leagueData.Count)
            return leagueData[i];
        else
            return null;
    }


    #region FFA

    public static List<string> FFAShips = new List<string>();
    public static float FFATimer = 0;
    #endregion

    #region Retention Feature


    public static int timeToNextDaily = -1;
    public static int dailyProgress = -1;

    #endregion

    /// <summary>
    /// Adds experience locally and raises the level once the requirement is reached.
    /// </summary>
    internal static bool AddExperience(long p)
    {
        // Worked case: with experience 80, a next requirement of 100 and p of 50, the total is
        // 130. That meets 100, so the level rises and experience becomes 30. With p of 10,
        // experience just becomes 90 and the method returns false.
        long newExperience = playerExperience + p;
        // The requirement is read while the level is still the old one, so it is the requirement
        // for reaching playerLevel + 1.
        long experienceRequirement = Settings.Instance.GetXPRequirementForLevel(playerLevel + 1);

        // Writes go through the properties, so during FirstTimeFlow's fake statistics it is the
        // fake experience and level that change.
        playerExperience += p;
        // The level rises by at most one per call. With a large p, the leftover may already meet
        // the next requirement; it stays as experience until another call.
        if (newExperience >= experienceRequirement)
        {
            playerLevel += 1;
            playerExperience = newExperience - experienceRequirement;
            BehaviourSingleton<AnalyticsManager>.Instance.TrackLevelUp();
            return true;
        }
        return false;
    }

    public static Genders gender = Genders.None;

}
