/// <summary>
/// Plain data read from the config JSON: a rating floor for each level cap, plus loot chances and
/// reward multipliers.
/// </summary>
[System.Serializable]
public class LimitationData
{
    public int maxLevel;
    public int minRating;
}
public class LootRewardData
{
    public float lootHardChance;
    public float lootSoftChance;
    public float lootExpChance;

    public float perkBaseChance;
    public float perkCumulationChance;

    public float hardMultiplier;
    public float softMultiplier;
    public float xpMultiplier;
}
