/*
 * Wraps an analytics SDK: Awake creates its component from a prefab under this object, starts a
 * session with the device id from ServerManager, and sends an alias event on first launch. Each
 * Track method builds a string dictionary of event fields, usually adding player level, currencies
 * from PlayerData or battle totals read through Achievements.Get, and sends it under an event
 * name. Because Get creates missing stats at 0, tracking before any battle reports zeros.
 */
using System.Collections.Generic;
using OmniataSDK;
using UnityEngine;

public class AnalyticsManager : BehaviourSingleton<AnalyticsManager> {
    public const string HS_SHOP = "shop";
    public const string HS_BATTLE_REWARD = "battleReward";

    private const string OMNIATA_API_KEY = "YOUR_OMNIATA_API_KEY";
    private const string OMNIATA_USER_ID = "YOUR_OMNIATA_USER_ID";
    private const string OMNIATA_ORGANIZATION = "YOUR_OMNIATA_ORGANIZATION";

    [SerializeField] private Omniata.LogLevel m_omniataLogLevel;
    /// <summary>
    /// Instantiated once in Awake by the surviving singleton and parented under it.
    /// </summary>
    [SerializeField] private Omniata m_omniataPrefab;

    protected override void Awake() {
        base.Awake();
        if( !m_isDestroyed ) {
            Omniata omniata = Instantiate( m_omniataPrefab );
            omniata.transform.SetParent( transform );
            // Needs the ServerManager singleton to be available when this Awake runs, since the
            // device id comes from it.
            Omniata.Instance.appDidLaunch( OMNIATA_API_KEY, BehaviourSingleton<ServerManager>.Instance.GetDeviceID(), OMNIATA_ORGANIZATION, m_omniataLogLevel );
            // PlayerPrefs persists across launches, so the alias event goes out once until the key
            // is cleared.
            if (!PlayerPrefs.HasKey("DidLaunch")) {
               PlayerPrefs.SetInt("DidLaunch", 1);
               TrackAlias();
            }
        }
    }

    private void TrackAlias() {
       var data = new Dictionary<string, string>();
       Omniata.Instance.TrackOm("om_alias",  data);
    }

    /// <summary>
    /// Pass-through for callers that choose their own event name and fields.
    /// </summary>
    public void TrackEvent(string type, Dictionary<string, string> data) {
        Omniata.Instance.TrackOm(type, data);
    }

    public void TrackShipModify(Dictionary<string, string> data) {
        // Mutates the caller's dictionary; Dictionary.Add throws if it already holds a PlayerLevel
        // key.
        data.Add("PlayerLevel", PlayerData.playerLevel.ToString());
        Omniata.Instance.TrackOm("ModifyShip", data);
    }

    public void TrackBattleEnd(string shipName, bool win, int rerolls) {
        var victoryCount = Achievements.Instance.Get("BattlesWon");
        var loseCount = Achievements.Instance.Get("BattlesLost");
        // Derived from the two stat counters, e.g. 12 won and 5 lost gives 17.
        var totalBattle = victoryCount + loseCount;
        Debug.Log("rerolls were " + rerolls);
        var data = new Dictionary<string, string> { 
             {"Victory", win ? "1" : "0"},
             {"ShipsDestroyed", Achievements.Instance.Get("ShipsDestroyed").ToString()},
             {"BattlesTotal", totalBattle.ToString()},
             {"ShipName", shipName },
             {"PlayerLevel", PlayerData.playerLevel.ToString()},
             {"Rerolls", rerolls.ToString()}
        };
    
        Omniata.Instance.TrackOm("BattleEnded",  data);
    }

    public void TrackLevelUp() {
        var data = new Dictionary<string, string> { 
             {"TimeFromStart", Singleton<TimeCounter>.Instance.timeFromStart.ToString()},

             {"BattlesTotal", (Achievements.Instance.Get("BattlesWon") + Achievements.Instance.Get("BattlesLost")).ToString()},
             {"BattlesWon", Achievements.Instance.Get("BattlesWon").ToString()},
             {"BattlesLost", Achievements.Instance.Get("BattlesLost").ToString()},

             {"ShipSlots", Shipyard.Instance.slotsOpen.ToString()},
             {"HardCurrency", PlayerData.hardCurrency.ToString()},
             {"SoftCurrency", PlayerData.softCurrency.ToString()},
             {"PlayerLevel", PlayerData.playerLevel.ToString()}
        };

        Omniata.Instance.TrackOm("LevelUp",  data);
    }

    public void TrackHardGain(string source, string item, int amount) {
        var data = new Dictionary<string, string> {
            { "Source", source },
            { "Item", item },
            { "Amount", amount.ToString() },
            { "HardCurrency", PlayerData.hardCurrency.ToString() },
            {"PlayerLevel", PlayerData.playerLevel.ToString()}
        };
        Omniata.Instance.TrackOm("HardGain",  data);
    }

    public void TrackFFABattle(int ships, float averageLevel, int xpGain) {
         var data = new Dictionary<string, string> {
             {"Ships", ships.ToString()},
             {"AverageShipLevel", averageLevel.ToString()},
             {"XPGain", xpGain.ToString()},
             {"PlayerLevel", PlayerData.playerLevel.ToString()}
         };
         Omniata.Instance.TrackOm("FFABattle",  data);
    }

    public void TrackDailyQuest(int progress) {
         var data = new Dictionary<string, string> {
             {"PlayerLevel", PlayerData.playerLevel.ToString()},
             {"Progress", progress.ToString()}
            };
         Omniata.Instance.TrackOm("DailyQuest",  data);
    }

    public void TrackCurrencyUse(string type ,int usedHard, int usedSoft, string item = null) {
        var data = new Dictionary<string, string> {
            {"Type", type},
            {"Item", item},
            {"UsedHard", usedHard.ToString()},
            {"UsedSoft", usedSoft.ToString()},
            {"PlayerHardCurrency", PlayerData.hardCurrency.ToString()},
            {"PlayerSoftCurrency", PlayerData.softCurrency.ToString()},
            {"PlayerLevel", PlayerData.playerLevel.ToString()}
        };
        // Both hard and soft spending go out under the HardUse event name, with the split carried
        // in UsedHard and UsedSoft.
        Omniata.Instance.TrackOm("HardUse",  data);
    }

    public void TrackBundlePurchase(string bundle) {
        var data = new Dictionary<string, string> {
              {"Bundle", bundle},
              {"PlayerLevel", PlayerData.playerLevel.ToString()}
         };
         Omniata.Instance.TrackOm("BundlePurchase",  data);
    }

    public void TrackLeagueIncrease(string league) {
        var victoryCount = Achievements.Instance.Get("BattlesWon");
        var loseCount = Achievements.Instance.Get("BattlesLost");
        var totalBattle = victoryCount + loseCount;
        var data = new Dictionary<string, string> {
              {"PlayerLevel", PlayerData.playerLevel.ToString()},
              {"BattlesTotal", totalBattle.ToString()},
              { "League", league.Replace(" ",string.Empty) }
         };
         Omniata.Instance.TrackOm("LeagueEnter",  data);
    }

    public void TrackAchievement(string achievement) {
        var data = new Dictionary<string, string> {
            {"TimeFromStart", Singleton<TimeCounter>.Instance.timeFromStart.ToString()},
            {"Achievement", achievement },
            {"PlayerLevel", PlayerData.playerLevel.ToString()}
        };
        Omniata.Instance.TrackOm("AchievementUnlock",  data);
    }

    public void TrackFacebookLogin(string source) {
        var data = new Dictionary<string, string> {
            {"TimeFromStart", Singleton<TimeCounter>.Instance.timeFromStart.ToString()},
            {"Source", source},
            {"PlayerLevel", PlayerData.playerLevel.ToString()}
        };
        Omniata.Instance.TrackOm("FacebookLogin",  data);
    }

    public void TrackFacebookShare(string league) {
        var data = new Dictionary<string, string> {
             { "League", league.Replace(" ",string.Empty) },
             {"PlayerLevel", PlayerData.playerLevel.ToString()}
        };
         Omniata.Instance.TrackOm("PromotionShare",  data);
    }

    public void TrackExpertView(bool toggle) {
        var data = new Dictionary<string, string> {
            {"ExpertView", toggle.ToString()},
            {"PlayerLevel", PlayerData.playerLevel.ToString()}
        };
         Omniata.Instance.TrackOm("ExpertToggle",  data);
    }

    public void TrackCigarDude(int accept, int hardValue, string ship) {
        var data = new Dictionary<string, string> {
            {"PlayerLevel", PlayerData.playerLevel.ToString()},
            {"Accept", accept.ToString()},
            {"HardValue", hardValue.ToString()},
            {"PlayerHardCurrency", PlayerData.hardCurrency.ToString()},
            {"PlayerSoftCurrency", PlayerData.softCurrency.ToString()}
        };
         Omniata.Instance.TrackOm("CigarDude",  data);
    }

    internal void TrackTutorial(FirstTimeFlow.FlowState state) {
        var data = new Dictionary<string, string> {
            { "TutorialFlow", state.ToString("F") },
            { "TutorialStepIndex", ((int)state).ToString() }
        };
        Omniata.Instance.TrackOm("TutorialFlow",  data);
    }

    internal void TrackRevenue(double price, string currency)
    {
        // Revenue goes through the SDK's dedicated call rather than a keyed event dictionary.
        Omniata.Instance.TrackOmRevenue(price, currency);
    }
}
