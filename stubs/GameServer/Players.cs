// Stand-in for the game's server (local, in memory): the config it prices from, the players it keeps
// and the fleets that fill a free-for-all round. Nothing is written to disk; a restart forgets every player.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>A bad request: the answer is the ErrorCodeData code as a plain integer body.</summary>
class Fail : Exception {
    public readonly int Code;
    public Fail(int code) : base("error " + code) { Code = code; }
    public static void Unless(bool ok, int code) { if (!ok) throw new Fail(code); }
}

/// <summary>Error codes shared with the game's ErrorCodeData.</summary>
static class Err {
    public const int Session = -1, Params = 1, Currency = 2, Requirements = 4, Blueprint = 5, Slot = 6,
        Module = 8, BlueprintDiffers = 9, InvalidNick = 10, NickTaken = 11, InRepair = 12, ConfigOutdated = 13,
        FacebookToken = 15, BattleRegistered = 16;
}

#pragma warning disable CS0649 // filled by Json.NET
/// <summary>The part of config.json (ConfigLoader's ConfigData) that the server prices and rewards from.</summary>
class Config {
    public class Bp { public string name, sname; public int cst, hc, lr, rt, t, ssc, xp, rm, hrm, rc, rrc, d, ffae; public float hrc; }
    public class Mod { public string name; public int rl, i, cst, hcst; }
    public Dictionary<string, Bp> blueprints = new Dictionary<string, Bp>();
    public Dictionary<string, Mod> modules = new Dictionary<string, Mod>();
    public List<long> levelLimits = new List<long>();
    public List<float> levelDiscounts = new List<float>();
    public int freeSlots = 2, durabilityLossOnWin = 1, durabilityLossOnLoss = 2, ffaLevelRequirement;
    public List<int> slotPrices = new List<int>();
    public Dictionary<string, int> iaps = new Dictionary<string, int>();
    public float ffaPriceMultiplier = 1, ffaEnemyExpMulti = 1, ffaEnemyHardMulti = 1, recycleRefundChance;
    public long ffaTimer = 3600;

    [JsonIgnore] public string Text, Hash;

    public static Config Load(string path) {
        string text = System.IO.File.ReadAllText(path);
        var c = JsonConvert.DeserializeObject<Config>(text);
        c.Text = text;
        using (var sha = System.Security.Cryptography.SHA1.Create())
            c.Hash = Convert.ToHexString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        return c;
    }

    public Bp Blueprint(string name) {
        Fail.Unless(name != null && blueprints.ContainsKey(name), Err.Blueprint);
        return blueprints[name];
    }

    /// <summary>levelLimits[L-1] is the experience needed within level L-1 to reach level L; 0 past the last level.</summary>
    public long XpToReach(int level) { return level >= 1 && level - 1 < levelLimits.Count ? levelLimits[level - 1] : 0; }

    /// <summary>Soft price of a blueprint: levelDiscounts[playerLevel - requiredLevel] off (the last entry beyond the list).</summary>
    public int ShipPrice(Bp bp, int level) {
        int over = level - bp.lr;
        float off = over >= 0 && levelDiscounts.Count > 0 ? levelDiscounts[Math.Min(over, levelDiscounts.Count - 1)] : 0;
        return (int)Math.Round(bp.cst * (1 - off));
    }
}

#pragma warning restore CS0649

/// <summary>A shipyard slot: the ship (JSON), its support ship (JSON or "") and its wear.</summary>
class Slot {
    public string Main = "", Support = "", Blueprint;
    public bool Ready = true;
    public int Durability;
    public DateTime RepairUntil = DateTime.MinValue;
    public bool Empty { get { return Main == ""; } }
    public bool InRepair { get { return !Empty && Durability <= 0; } }
}

/// <summary>The opponent handed out by FindLeagueOpponent, kept until VerifyBattleResult settles the battle.</summary>
class Opponent {
    public string Name, Main, Support = "", Blueprint;
    public int Rating;
    public Player Owner;
    public int OwnerSlot = -1;
    public string SlotData() { return JsonConvert.SerializeObject(new { main = Main, support = Support, playerName = Name }); }
}

class Player {
    public string Id = Guid.NewGuid().ToString("N"), DeviceID, Session, Nickname = "", Fb;
    public string Achievements = "{\"time\":0,\"startTime\":0,\"nickname\":\"\",\"stats\":{},\"achievements\":[]}";
    public int Soft = 1000, Hard = 50, Level = 1, Rating, Wins, Losses;
    public long Exp;
    public List<Slot> Slots = new List<Slot>();
    public List<string> Techs = new List<string>(), FfaShips = new List<string>();
    public JArray Retention = new JArray();
    public DateTime FfaReady = DateTime.MinValue, DailyStart = DateTime.UtcNow;
    public int DailyProgress;
    public Opponent Battle, LastOpponent;
    public int BattleSlot = -1, Rerolls, SellSlot = -1, SellHard;

    public const int DailyGoal = 3;

    public void AddXp(Config c, long xp) {
        Exp += xp;
        for (long need = c.XpToReach(Level + 1); need > 0 && Exp >= need; need = c.XpToReach(Level + 1)) {
            Exp -= need;
            Level++;
        }
    }

    /// <summary>Ends finished repairs and starts a new daily period when the old one is over.</summary>
    public void Refresh(Config c) {
        var now = DateTime.UtcNow;
        foreach (var s in Slots)
            if (s.InRepair && now >= s.RepairUntil) s.Durability = c.Blueprint(s.Blueprint).d;
        if (now >= DailyStart.AddDays(1)) { DailyStart = now; DailyProgress = 0; }
    }

    public int SecondsToNextDaily() { return Math.Max(0, (int)Math.Ceiling((DailyStart.AddDays(1) - DateTime.UtcNow).TotalSeconds)); }

    public Slot Ship(int slot) {
        Fail.Unless(slot >= 0 && slot < Slots.Count && !Slots[slot].Empty, Err.Slot);
        return Slots[slot];
    }

    public string SlotData(Slot s) {
        return s.Empty ? "" : JsonConvert.SerializeObject(new { main = s.Main, support = s.Support, playerName = Nickname });
    }
}

static class BuiltIn {
    public static string Ship(string blueprint, params string[] modules) {
        // modules: "Name x y"
        return JsonConvert.SerializeObject(new {
            blueprint,
            modules = modules.Select(m => m.Split(' ')).Select(m => new { module = m[0], x = int.Parse(m[1]), y = int.Parse(m[2]) })
        });
    }

    /// <summary>The ship in slot 0 of a new player.</summary>
    public static readonly string StartingShip = Ship("Scout", "Cannon 1 0", "Reactor 1 1", "Thruster 0 2", "ArmorPlate 0 1");

    /// <summary>The support ship a blueprint with ssc &gt; 0 gets when none is posted.</summary>
    public static string DefaultSupport(string blueprint) { return Ship(blueprint, "Cannon 0 0", "Reactor 0 1"); }

    /// <summary>The fleets that fill a free-for-all round ("Challenger" names are not kept by PlayerData.InsertEnemyName).</summary>
    public static readonly List<Opponent> Opponents = new List<Opponent> {
        new Opponent { Name = "Challenger Vex", Blueprint = "Scout" }, new Opponent { Name = "Challenger Orin", Blueprint = "Warden" },
        new Opponent { Name = "Challenger Mara", Blueprint = "Bastion" }, new Opponent { Name = "Challenger Kade", Blueprint = "Titan" },
    };
}
