using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's tunable numbers; ConfigLoader fills them from the server's config.
/// </summary>
public class Settings : BehaviourSingleton<Settings>
{
    public string applicationVersionHACK = "1.0";
    public bool expertModuleView;

    public List<long> xpLimits = new List<long>();
    public List<float> discountsPerLevel = new List<float>();
    public List<int> slotPrices = new List<int>();
    public Dictionary<string, int> iaps = new Dictionary<string, int>();
    public int freeSlots;

    public float ffaPriceMultiplier;
    public float ffaFlagDmgBonus;
    public float ffaFlagHPBonus;
    public int ffaLevelRequirement;

    public int countToRecycle;
    public float recycleRefundChance;

    public float suddenStartTimer = float.MaxValue;
    public float suddenDpsIncrease;

    /// <summary>
    /// The experience needed to reach the level from the one below it: levelLimits[level - 1],
    /// the last entry for any level past the list.
    /// </summary>
    public long GetXPRequirementForLevel(int level)
    {
        if (xpLimits.Count == 0)
        {
            return long.MaxValue;
        }
        return xpLimits[Mathf.Clamp(level - 1, 0, xpLimits.Count - 1)];
    }
}
