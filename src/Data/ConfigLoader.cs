/*
 * Reads a JSON config, checks its minimum version against the running app's version, and copies
 * its values onto the shared Settings instance, the blueprint objects and the module prefabs.
 * ApplyConfig deserializes the JSON into the nested helper classes, stores the required version in
 * PlayerPrefs, and asks UpdateNeeded whether the app is behind. If it is, ApplyConfig shows a
 * popup whose only button quits and stops before touching any setting. Otherwise it overwrites the
 * global settings, then walks the blueprint and module dictionaries, looking each entry up in
 * BlueprintDatabase or ModuleDatabase and overwriting that object's fields in place.
 */
using System;
using System.Collections.Generic;
using Data;
using UI.Popup;
using UnityEngine;
using Newtonsoft.Json;

namespace Data {
public class ConfigLoader
{
    /// <summary>
    /// Compares dot-separated integer versions one component at a time, left to right, over the new
    /// version's length. A component missing from the old version counts as 0, and the first
    /// unequal pair decides. Examples: old 1.2.3 against new 1.3 returns true at the second
    /// component; old 1.2 against new 1.2.0 is equal throughout and returns false; old 1.2.1
    /// against new 1.2 stops after two equal components and returns false, because extra old
    /// components are never read.
    /// </summary>
    public static bool UpdateNeeded(string oldVersion, string newVersion)
    {
        string[] ovs = oldVersion.Split('.');
        string[] nvs = newVersion.Split('.');
        Debug.Log("new " + (newVersion) + " old " + (oldVersion));
        for (int i = 0; i < nvs.Length; i++)
        {
            int o = 0;
            if (ovs.Length > i)
            {
                // Here and for the new component below, a part that isn't an integer, such as the
                // empty one in "1..2", makes Convert.ToInt32 throw a FormatException.
                o = Convert.ToInt32(ovs[i]);
            }

            int n = Convert.ToInt32(nvs[i]);
            // A higher new component means the app is behind. A lower one means the app is ahead,
            // and later components no longer matter.
            if (n > o)
            {
                return true;
            }

            if (o > n)
            {
                return false;
            }
        }

        // Reached when every compared component is equal, or when the new version has no
        // components beyond the old one's.
        return false;
    }


    /// <summary>
    /// Json.NET leaves members that are absent from the JSON at their defaults, so a missing
    /// section leaves its setting null, zero or at its initializer. The blueprints and modules
    /// dictionaries are iterated without a check, so the JSON must contain both.
    /// </summary>
    public static void ApplyConfig(string configJSON)
    {
        ConfigData data = JsonConvert.DeserializeObject<ConfigData>(configJSON);

        // Old is the running app's version as held in Settings; new is the oldest version the
        // config accepts.
        string oldVersion = Settings.Instance.applicationVersionHACK;
        string newVersion = data.minimumVersion;

        // Saved before the comparison, so the required version is stored even when the update
        // popup ends the method.
        PlayerPrefs.SetString("RequiredVersion", newVersion);

        var isUpdateNeeded = UpdateNeeded(oldVersion, newVersion);
        if (isUpdateNeeded)
        {
            // The popup's only action quits the application, and the early return leaves every
            // Settings, blueprint and module value as it was before the call.
            PopupManager.Instance.ShowOkPopup("Update Game", "New update available!", "Quit", delegate() { Application.Quit(); });
            return;
        }

        // Lists and dictionaries are assigned by reference: from here on, Settings holds the very
        // objects the config produced.
        Settings.Instance.xpLimits = data.levelLimits;
        Settings.Instance.discountsPerLevel = data.levelDiscounts;
        Settings.Instance.freeSlots = data.freeSlots;
        Settings.Instance.slotPrices = data.slotPrices;

        // If the JSON has no iaps member, this is ConfigData's built-in table.
        Settings.Instance.iaps = data.iaps;

        #region Ffa
        Settings.Instance.ffaPriceMultiplier = data.ffaPriceMultiplier;
        Settings.Instance.ffaFlagDmgBonus = data.ffaFlagDmgBonus;
        Settings.Instance.ffaFlagHPBonus = data.ffaFlagHPBonus;
        Settings.Instance.ffaLevelRequirement = data.ffaLevelRequirement;
        #endregion


        #region Recycle
        Settings.Instance.countToRecycle = data.countToRecycle;
        Settings.Instance.recycleRefundChance = data.recycleRefundChance;
        #endregion

        #region Suddendeath
        Settings.Instance.suddenStartTimer = data.suddenStartTimer;
        Settings.Instance.suddenDpsIncrease = data.suddenDpsIncrease;
        #endregion


        // Blueprints are looked up by the name field inside each entry, not by the dictionary key;
        // the key is never read here.
        foreach (KeyValuePair<string, ShipGridData> pair in data.blueprints)
        {
            ShipGridData bpData = pair.Value;
            Blueprint bp = BlueprintDatabase.Instance.GetBlueprint(bpData.name);
            // A blueprint with no match is skipped, and this method reports nothing for it.
            if (bp)
            {
                bp.repairCost = bpData.rc;
                bp.name = bpData.name;
                bp.cost = bpData.cst;
                bp.requiredLevel = bpData.lr;
                bp.repairTime = bpData.rt;
                bp.tier = bpData.t;
                bp.baseMovementSpeed = bpData.ms;
                bp.baseTurnSpeed = bpData.ts;
                bp.supportShipCount = bpData.ssc;
                bp.xpReward = bpData.xp;
                bp.softReward = bpData.rm;

                bp.hardCost = bpData.hc;
                bp.hardReward = bpData.hrm;
                bp.rerollCost = bpData.rrc;
                bp.sellChance = bpData.hrc;

                bp.durability = bpData.d;
                bp.ffaPriceExtra = bpData.ffae;
            }
        }

        // Modules, unlike blueprints, are looked up by the dictionary key. modData.name only goes
        // to moduleName, while ModuleDatabase indexes prefabs by their name, so later lookups with
        // the same key still match.
        foreach (KeyValuePair<string, ModuleData> pair in data.modules)
        {
            ModuleData modData = pair.Value;
            // ModuleDatabase logs a warning and returns null for an unknown key, and the check
            // below then skips that entry.
            ShipBuilding.Modules.Module m = ModuleDatabase.Instance.GetModulePrefab(pair.Key);
            if (m)
            {
                // These writes change the prefab objects stored in ModuleDatabase itself, so every
                // later reader of those prefabs sees the new values.
                m.moduleName = modData.name;
                m.techTreeIndex = modData.i;
                m.requiredPlayerLevel = modData.rl;
                // w and h are combined into the module's size as one IntVector2.
                m.size = new IntVector2(modData.w, modData.h);
                m.armor = modData.a;
                m.reflect = modData.r;
                m.powerUsage = modData.pu;
                m.powerGeneration = modData.pg;
                m.mass = modData.m;
                m.maxHealth = modData.hlt;
                m.explosionDamage = modData.ed;
                m.explosionRadius = modData.er;
                m.cost = modData.cst;
                m.hardCost = modData.hcst;
                // Each type check below is independent. A module that is an instance of several of
                // these types gets every matching group of fields; a module of none of them keeps
                // only the common fields set above.
                ShipBuilding.Modules.Engine e = m as ShipBuilding.Modules.Engine;
                if (e != null)
                {
                    e.enginePower = modData.ep;
                    e.turnSpeed = modData.ts;
                }

                ShipBuilding.Modules.Gun g = m as ShipBuilding.Modules.Gun;
                if (g != null)
                {
                    g.damage = modData.dmg;
                    g.attackSpeed = modData.ats;
                    g.fireCone = modData.fc;
                    g.shootSpread = modData.ss;
                    g.range = modData.rng;
                    g.impactForce = modData.imf;
                    g.impactPush = modData.ip;
                    g.recoilForce = modData.rf;
                    g.recoilPush = modData.rp;
                }

                ShipBuilding.Modules.Laser l = m as ShipBuilding.Modules.Laser;
                if (l != null)
                {
                    l.duration = modData.msd;
                }

                ShipBuilding.Modules.Missile mi = m as ShipBuilding.Modules.Missile;
                if (mi != null)
                {
                    mi.missileExplosionRadius = modData.mer;
                    mi.missileCount = modData.mc;
                    mi.missileExplosionForce = modData.mef;
                    mi.missileLifetime = modData.mlf;
                    mi.missileSpeed = modData.mspd;
                    mi.missileAcceleration = modData.macc;
                    mi.missileFlightJitter = modData.mfj;
                }

                ShipBuilding.Modules.ShieldModule s = m as ShipBuilding.Modules.ShieldModule;
                if (s != null)
                {
                    s.radius = modData.sr;
                    s.absorbAmount = modData.sa;
                    s.regen = modData.smr;
                    s.regenSpeed = modData.srs;
                }

                ShipBuilding.Modules.PiercingBallistic pb = m as ShipBuilding.Modules.PiercingBallistic;
                if (pb != null)
                {
                    pb.damageDropOff = modData.ddo;
                }

                ShipBuilding.Modules.AfterBurner ab = m as ShipBuilding.Modules.AfterBurner;
                if (ab != null)
                {
                    ab.Duration = modData.dur;
                    ab.Cd = modData.cd;
                    ab.Deadcone = modData.dc;
                    ab.MovementBoost = modData.mvmb;
                    ab.TurnBoost = modData.tb;
                }

            }
        }
    }

    #region Helper classes
    /// <summary>
    /// Mirrors one blueprint entry of the config JSON. ApplyConfig copies only some of these fields
    /// onto the Blueprint.
    /// </summary>
    class ShipGridData
    {
        public string name;
        /// <summary>
        /// w and h start at 1, and Json.NET keeps that value when the JSON omits them.
        /// </summary>
        public int w = 1;
        public int h = 1;
        public ModuleTypes[] g;
        public int s;
        public string sname;
        public int ssc;
        public float ms;
        public float ts;
        public int cst; //money
        public int lr; //player level
        public int rt;
        public int t;
        public int mir;
        public int mxr;
        public int xp;
        public int rm; //reward money
        public int rc;

        public int hc;
        public int hrm;
        public int rrc;
        public float hrc;

        public int d;
        public int sa;
        public int sd;
        public int ffae;
    }

    /// <summary>
    /// Mirrors one module entry, with the fields of every module subtype in one flat class.
    /// ApplyConfig reads only the groups that match the prefab's runtime type.
    /// </summary>
    class ModuleData
    {
        public string name;
        public int rl;
        public int i;

        public int t;

        public int c;
        public int w;
        public int h;

        public int a;
        public float r;
        public float pu;
        public float pg;
        public float m;
        public float ep;
        public float ts;
        public float hlt;
        public float er;
        public float ed;

        public int cst;
        public int hcst;

        public float dmg;
        public float ats;
        public float fc;
        public float ss;
        public float rng;
        public float ip;
        public float imf;
        public float rp;
        public float rf;

        public float msd;

        public float mer;
        public int mc;
        public float mef;
        public float mlf;
        public float mspd;
        public float macc;
        public float mfj;

        public float sr;
        public float sa;
        public float smr;
        public float srs;

        public float ddo;

        public float dur;
        public float cd;
        public float mvmb;
        public float tb;

        public float dc;
    }

    /// <summary>
    /// Root of the config JSON as ApplyConfig deserializes it.
    /// </summary>
    class ConfigData
    {
        public Dictionary<string, ModuleData> modules;
        public Dictionary<string, ShipGridData> blueprints;
        public string minimumVersion;
        public int checkLine;
        public int lossLine;
        public int masterLine;
        public int activeSeason;
        public List<long> levelLimits;
        public List<LimitationData> rankedLevelLimits;
        public List<float> levelDiscounts;
        public int freeSlots;
        public List<int> slotPrices;

        public int durabilityLossOnWin;
        public int durabilityLossOnLoss;

        public LootRewardData lootData;

        #region Iaps
        /// <summary>
        /// Holds an int per product id and is kept when the JSON has no iaps member. ApplyConfig
        /// hands this dictionary to Settings.iaps.
        /// </summary>
        public Dictionary<string, int> iaps = new Dictionary<string, int>
        {
            {"com.melrenix.stardom.package1", 25},
            {"com.melrenix.stardom.package2", 105},
            {"com.melrenix.stardom.package3", 250},
            {"com.melrenix.stardom.package4", 580},
            {"com.melrenix.stardom.package5", 1900},
            {"com.melrenix.stardom.package6", 3250}
        };

        #endregion

        #region Ffa
        public float ffaPriceMultiplier;
        public long ffaTimer;
        public float ffaRandomAttackBoost;
        public float ffaEnemyExpMulti;
        public float ffaFriendExpMulti;
        public float ffaEnemyHardMulti;
        public float ffaFriendHardMulti;

        public float ffaFlagDmgBonus;
        public float ffaFlagHPBonus;
        public int ffaLevelRequirement;
        #endregion

        #region Recycle
        public int countToRecycle;
        public float recycleRefundChance;
        #endregion

        #region Sudden death
        public float suddenStartTimer;
        public float suddenDpsIncrease;
        #endregion
    }
    #endregion
}
}
