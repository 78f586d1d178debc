/*
 * One retention battle's slot, enemy blueprint, result, and XP and money rewards; ToString joins
 * them into one labeled line.
 */
using Newtonsoft.Json;
 
public class RetentionBattleData
{
    public int slot;
    public string blueprint;

    public bool result;

    public long rewardXP;
    public long rewardMoney;

    public override string ToString()
    {
        return "slot: " + slot + ", eShip: " + blueprint + ", result: " + result + ", xp: " + rewardXP + ", money: " + rewardMoney;
    }
}
