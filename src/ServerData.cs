/// <summary>
/// The rewards of a daily quest completed in the last battle.
/// </summary>
public static class DailyQuest
{
    public static bool dailyComplete;
    public static int rewardHard;
    public static int rewardSoft;
    public static int rewardXP;
}

public class FriendData
{
    public string nickname;
    public int rating;

    public FriendData(string nickname, int rating)
    {
        this.nickname = nickname;
        this.rating = rating;
    }
}
