/*
 * Fills one text field with the player's level, experience toward the next level, league, rating
 * and four achievement counters, read from PlayerData, Settings and Achievements on each
 * UpdateStats call.
 */
using UnityEngine;

namespace UI
{
    public class ProfileStats : MonoBehaviour 
    {
		[SerializeField]
		private UnityEngine.UI.Text m_text;

		public void UpdateStats()
        {
            // The requirement is looked up for playerLevel + 1, so experience shows as the current
            // amount over the amount needed for the next level.
            long nextLevelExp = BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(PlayerData.playerLevel + 1);
            PlayerData.LeagueData leagueData = PlayerData.GetLeagueForRating(PlayerData.rating);
            string text =	"Level: "		+ PlayerData.playerLevel +
							"\nExperience: " + PlayerData.playerExperience + "/" + nextLevelExp +
							"\nLeague: " + leagueData.name +
							"\nRating: " + PlayerData.rating +
							"\nVictories: " + BehaviourSingleton<Achievements>.Instance.Get("BattlesWon") +
							"\nDefeats: " + BehaviourSingleton<Achievements>.Instance.Get("BattlesLost") +
							"\nTechs Unlocked: " + BehaviourSingleton<Achievements>.Instance.Get("TechsUnlocked") +
							"\nShips Destroyed: " + BehaviourSingleton<Achievements>.Instance.Get("ShipsDestroyed");
			m_text.text = text;
        }
    }
}
