/*
 * Tracks player statistics and one-time achievements by listening to shipyard, battle, tech and
 * rating events, counting into a string-keyed stat dictionary and unlocking achievement ids when
 * thresholds are crossed. All state lives in one AchievementData object, written as JSON to the
 * persistent data path on every stat change and also uploaded to the server when an achievement
 * unlocks. DeserializeData reconciles server data with the local file at load and announces
 * AchievementsLoadedEvent, and Clear resets both memory and file. Other components, such as the
 * analytics manager, read totals through Get.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class Achievements : BehaviourSingleton<Achievements> {
    /// <summary>
    /// Appended directly to Application.persistentDataPath, so the leading slash supplies the path
    /// separator.
    /// </summary>
    private const string FILENAME = "/stats.json";

    /// <summary>
    /// Replaced wholesale by LoadFile, DeserializeData and Clear, so no code should hold on to a
    /// reference to an earlier instance.
    /// </summary>
    private AchievementData m_data = new AchievementData();

    /// <summary>
    /// Sent after DeserializeData or Clear has replaced the data, so listeners can refresh from the
    /// new values.
    /// </summary>
    public class AchievementsLoadedEvent : EventManager.IEvent { }

    /// <summary>
    /// Catalogue searched by UnlockAchievement for the popup title; an id missing here is still
    /// recorded and saved, just without popup or tracking. The league ids (lei through lem) are
    /// only unlocked through UnlockLeagueAchi.
    /// </summary>
    public static readonly List<Achievement> achievements = new List<Achievement>() {
        new Achievement { id = "ws1",    title = "Prove it",                description = "Winstreak of 1." },
        new Achievement { id = "ws3",    title = "Hat Trick",               description = "Winstreak of 3." },
        new Achievement { id = "ws5",    title = "Aced",                    description = "Winstreak of 5." },
        new Achievement { id = "ws10",   title = "Overpowered",             description = "Winstreak of 10." },
        new Achievement { id = "ws15",   title = "Domination",              description = "Winstreak of 15." },
        new Achievement { id = "ws25",   title = "Godlike",                 description = "Winstreak of 25." },
        new Achievement { id = "fss",    title = "Out with the Old",        description = "Sell your first ship." },
        new Achievement { id = "fsb",    title = "In with the New",         description = "First ship built." },
        new Achievement { id = "sbu50",  title = "Ringfighter",             description = "50 Ships destroyed."},
        new Achievement { id = "sbu100", title = "Breakin' It",             description = "100 Ships destroyed."},
        new Achievement { id = "sbu250", title = "A Good Scrap",            description = "250 Ships destroyed."},
        new Achievement { id = "sbu1000",title = "Mean Business",           description = "1000 Ships destroyed."},
        new Achievement { id = "sbu5000",title = "Debris Field",            description = "5000 Ships destroyed."},
        new Achievement { id = "sbu10000",title = "The Reckoning",          description = "10000 Ships destroyed."},

        new Achievement { id = "lei",    title = "Getting your Toes Wet",   description = "Enter Iron League."},
        new Achievement { id = "leb",    title = "Welcome Aboard",          description = "Enter Bronze League."},
        new Achievement { id = "les",    title = "Reaching Higher",         description = "Enter Silver League."},
        new Achievement { id = "leg",    title = "Shoot for the Stars",     description = "Enter Gold League."},
        new Achievement { id = "lep",    title = "Bring it On!",            description = "Enter Platinum League."},
        new Achievement { id = "led",    title = "Starside Celebrity",      description = "Enter Diamond League."},
        new Achievement { id = "lec",    title = "Best of the Best",        description = "Enter Champion League."},
        new Achievement { id = "lem",    title = "Galactic Legend",         description = "Enter Master League."},
        new Achievement { id = "tu10",   title = "Curiosity",               description = "Research 10 Techs."},
        new Achievement { id = "tu20",   title = "Discoveries",             description = "Research 20 Techs."},
        new Achievement { id = "tu30",   title = "Mass Research",           description = "Research 30 Techs."},
        new Achievement { id = "tu40",   title = "Technophile",             description = "Research 40 Techs."},
        new Achievement { id = "tu50",   title = "Cutting Edge",            description = "Research 50 Techs."},

        new Achievement { id = "bhls",    title = "Takedown!",              description = "Win against a much higher level ship."},
        new Achievement { id = "ltlls",    title = "We shall not Speak of This Again",              description = "Lose against a much lower level ship."},
        new Achievement { id = "sbf2m",    title = "Stakeout",              description = "Survive a 2 minute battle."},
        new Achievement { id = "bsws",    title = "I'll be your Wingman",              description = "Destroy enemy with supports."},
    };


    protected override void Awake() {
        base.Awake();
        // Subscriptions happen only when the base singleton has not flagged this instance as
        // destroyed.
        if( !m_isDestroyed ) {
            EventManager.Attach<Shipyard.ShipBuiltEvent>( OnShipBuilt );
            EventManager.Attach<Shipyard.ShipSoldEvent>( OnShipSold );
            EventManager.Attach<BattleManager.BattleWonEvent>( OnBattleWon );
            EventManager.Attach<BattleManager.BattleLostEvent>( OnBattleLost );
            EventManager.Attach<BattleManager.ShipDestroyedEvent>( OnShipDestroyed );
            EventManager.Attach<BattleManager.ShipLostEvent>( OnShipLost );
            EventManager.Attach<ServerManager.UnlockedTechsLoaded>( OnTechsLoaded );
            EventManager.Attach<BattleManager.RatingChangedEvent>(OnRatingChanged);
        }
    }

    /// <summary>
    /// Detaches all eight handlers attached in Awake, whether or not they were attached.
    /// </summary>
    private void OnDestroy() {
        EventManager.Detach<Shipyard.ShipBuiltEvent>( OnShipBuilt );
        EventManager.Detach<Shipyard.ShipSoldEvent>( OnShipSold );
        EventManager.Detach<BattleManager.BattleWonEvent>( OnBattleWon );
        EventManager.Detach<BattleManager.BattleLostEvent>( OnBattleLost );
        EventManager.Detach<BattleManager.ShipDestroyedEvent>( OnShipDestroyed );
        EventManager.Detach<BattleManager.ShipLostEvent>( OnShipLost );
        EventManager.Detach<ServerManager.UnlockedTechsLoaded>( OnTechsLoaded );
        EventManager.Detach<BattleManager.RatingChangedEvent>(OnRatingChanged);
    }

    private void OnRatingChanged(BattleManager.RatingChangedEvent e) {
        // Keeps a running maximum, so a drop in rating leaves TopRating unchanged; the first
        // comparison is against 0 because missing keys start at 0.
        if(e.rating > Get("TopRating")) {
            Set("TopRating", e.rating);
        }
    }

    public int GetMaxRating() {
        return Get("TopRating");
    }
    public void SetSeenShip(int value) {
        Set("ShipSeen", value);
    }

    /// <summary>
    /// True until SetSeenShip stores a non-zero value, including when the key was never written.
    /// </summary>
    public bool HasNewShip() {
        return Get("ShipSeen") == 0;
    }

    private void OnTechsLoaded(ServerManager.UnlockedTechsLoaded e) {
        // Stores the reported total rather than adding to it, so each load overwrites. Example: 35
        // techs unlocks tu10, tu20 and tu30; repeated loads are harmless because UnlockAchievement
        // ignores ids already held.
        int techsUnlocked = e.unlockList.Count;
        Set("TechsUnlocked", techsUnlocked);
        if(techsUnlocked >= 10) UnlockAchievement("tu10");
        if(techsUnlocked >= 20) UnlockAchievement("tu20");
        if(techsUnlocked >= 30) UnlockAchievement("tu30");
        if(techsUnlocked >= 40) UnlockAchievement("tu40");
        if(techsUnlocked >= 50) UnlockAchievement("tu50");
    }

    private void OnShipLost(BattleManager.ShipLostEvent e) {
        Add("ShipsLost", 1);
    }

    private void OnShipDestroyed(BattleManager.ShipDestroyedEvent e) {
        // Add returns the new total, e.g. the 250th kill returns 250 and satisfies sbu50 through
        // sbu250; the lower tiers are already held and skipped.
        int totalKills = Add("ShipsDestroyed",1);

        if(totalKills >= 50) UnlockAchievement("sbu50");
        if(totalKills >= 100) UnlockAchievement("sbu100");
        if(totalKills >= 250) UnlockAchievement("sbu250");
        if(totalKills >= 1000) UnlockAchievement("sbu1000");
        if(totalKills >= 5000) UnlockAchievement("sbu5000");
        if(totalKills >= 10000) UnlockAchievement("sbu10000");

    }

    private void OnBattleWon(BattleManager.BattleWonEvent e) {
        // A shipDiff below -8 counts as beating a much higher level ship; OnBattleLost uses the
        // mirrored bound above 8.
        if(e.shipDiff < -8)
            UnlockAchievement("bhls");
        // Compared against 120, matching the two minute description.
        if(e.duration > 120)
            UnlockAchievement("sbf2m");
        if(e.enemyCount > 1)
            UnlockAchievement("bsws");

        Add("BattlesWon", 1);
        // Grows by one per win and is reset to 0 only in OnBattleLost; a third consecutive win
        // returns 3, satisfying ws1 and ws3.
        int winStreak = Add("WinStreak", 1);
        if(winStreak >= 1) UnlockAchievement("ws1");
        if(winStreak >= 3) UnlockAchievement("ws3");
        if(winStreak >= 5) UnlockAchievement("ws5");
        if(winStreak >= 10) UnlockAchievement("ws10");
        if(winStreak >= 15) UnlockAchievement("ws15");
        if(winStreak >= 25) UnlockAchievement("ws25");
    }

    private void OnBattleLost(BattleManager.BattleLostEvent e) {
        Debug.Log("diff " + e.shipDiff);
        if(e.shipDiff > 8)
            UnlockAchievement("ltlls");
        // Resets the streak so the next win counts as 1 again.
        Set("WinStreak", 0);
        Add("BattlesLost", 1);
    }

    private void OnShipSold(Shipyard.ShipSoldEvent e) {
        int shipsSold = Add("ShipsSold", 1);
        if(shipsSold >= 1) UnlockAchievement("fss");
    }

    private void OnShipBuilt(Shipyard.ShipBuiltEvent e) {
        int shipsBuilt = Add("ShipsBuilt", 1);
        if(shipsBuilt >= 1) UnlockAchievement("fsb");
    }

    /// <summary>
    /// Passes the string straight through as an achievement id, so callers must give catalogue ids
    /// such as "leg", not league names.
    /// </summary>
    public void UnlockLeagueAchi (string league) {
        UnlockAchievement(league);
    }
    
    /// <summary>
    /// Unlock an achievement (using the provided ID) and prompt the user with a message if the achievement is new.
    /// </summary>
    private void UnlockAchievement(string achievementId) {
        // While the first-time flow fakes statistics, nothing is recorded, saved or uploaded.
        if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
            return;

        // Makes unlocking idempotent: the popup, tracking, save and upload happen only the first
        // time an id is added.
        if(m_data.achievements.Contains(achievementId)) return;
        m_data.achievements.Add(achievementId);
        Achievement achi = achievements.Find(e => e.id == achievementId);
        if(achi != null) {
            BehaviourSingleton<AchievementPopupper>.Instance.ShowPopup(achi.title);
            // Spaces are removed for the tracked name, e.g. "Prove it" becomes "Proveit".
            var result = achi.title.Replace(" ", string.Empty);
            BehaviourSingleton<AnalyticsManager>.Instance.TrackAchievement(result);
        }
        // Unlocks are written locally and sent to the server, while plain stat changes through Set
        // and Add are only written locally.
        SaveFile();
        UploadFile();
    }

    public bool IsUnlocked(string achievementId) {
        return m_data.achievements.Contains(achievementId);
    }

    /// <summary>
    /// The key is created at 0 before reading, so Get never throws on an unknown key and returns 0
    /// for it.
    /// </summary>
    public int Get(string key) {
        AssertStats(key);
        return m_data.stats[key];
    }
	
    /// <summary>
    /// Overwrites and immediately rewrites the file; returns the stored value.
    /// </summary>
    public int Set(string key, int amount) {
        AssertStats(key);
        m_data.stats[key] = amount;
        SaveFile();
        return m_data.stats[key];
    }

    /// <summary>
    /// Each call rewrites the whole JSON file and returns the new total so callers can check
    /// thresholds.
    /// </summary>
    private int Add(string key, int amount = 1) {
        AssertStats(key);
        m_data.stats[key] += amount;
        SaveFile();
        return m_data.stats[key];
    }

    /// <summary>
    /// Lazily creates keys at 0; this is what lets Get, Set and Add accept any string.
    /// </summary>
    private void AssertStats(string key) {
        if(!m_data.stats.ContainsKey(key)) {
            m_data.stats.Add(key, 0);
        }
    }

    /// <summary>
    /// When the file exists the in-memory data is replaced by its contents; otherwise m_data is
    /// left untouched and false is returned.
    /// </summary>
    public bool LoadFile() {
        if(File.Exists(Application.persistentDataPath + FILENAME)) {
            string content = File.ReadAllText(Application.persistentDataPath + FILENAME);
            m_data = JsonConvert.DeserializeObject<AchievementData>(content);
            return true;
        }
        return false;
    }

    public void SaveFile() {
        // Each save stamps the current nickname and time; DeserializeData compares these fields to
        // choose between the local and server copies.
        m_data.nickname = PlayerData.nickname;
        m_data.time = UnixTimeNow();
        string content = JsonConvert.SerializeObject(m_data);
        File.WriteAllText(Application.persistentDataPath + FILENAME, content);
    }

    public long UnixTimeNow() {
        // Whole seconds since the Unix epoch; the cast truncates the fractional part.
        return (long)(System.DateTime.UtcNow - new System.DateTime(1970,1,1,0,0,0)).TotalSeconds;
    }

    public void RegisterStartTime() {
        m_data.startTime = UnixTimeNow();
    }

    /// <summary>
    /// Elapsed seconds since RegisterStartTime; if it was never called, startTime is 0 and the
    /// result equals UnixTimeNow.
    /// </summary>
    public long TimeFromStart() {
        return UnixTimeNow() - m_data.startTime;
    }

    public void UploadFile() {
        BehaviourSingleton<ServerManager>.Instance.SaveAchievements(JsonConvert.SerializeObject(m_data));
    }

    /// <summary>
    /// Serialized shape shared by the local file and the server upload.
    /// </summary>
    class AchievementData {
        public long time;
        public long startTime;
        public string nickname;
        public Dictionary<string, int> stats = new Dictionary<string, int>();
        public List<string> achievements = new List<string>();
    }

    public class Achievement {
        public string id;
        public string title;
        public string description;
    }

    /// <summary>
    /// The local file and the given data are compared: for the same player the newer copy wins,
    /// and a local copy as new or newer (stats changed since the last upload) is uploaded.
    /// </summary>
    internal void DeserializeData(string data) {
        // LoadFile runs first so m_data holds the local copy, if any, for the comparison below.
        bool local = LoadFile();
        AchievementData given = JsonConvert.DeserializeObject<AchievementData>(data);
        // Example: same nickname, local time 1000 and given time 900 keeps and re-uploads the
        // local copy; a nickname mismatch, missing file or older local time adopts the given data.
        if (local && m_data.nickname == given.nickname && m_data.time >= given.time) {
            UploadFile();
        } else {
            m_data = given;
        }
        // Gender is kept as a stat and cast to the enum, so an absent key yields the enum value 0.
        PlayerData.gender = (PlayerData.Genders)Get("gender");
        EventManager.Send(new AchievementsLoadedEvent());
    }

    internal void Clear() {
        m_data = new AchievementData();
        // Deleting the file makes a later LoadFile return false; listeners are notified as after a
        // load.
        File.Delete(Application.persistentDataPath + FILENAME);
        EventManager.Send(new AchievementsLoadedEvent());
    }
}
