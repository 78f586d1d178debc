/*
 * Subscribes only while enabled and shows "Loading..." until LeaderboardLoadedEvent arrives, then
 * writes one line per row in the form "rank. name - rating".
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The leaderboard tab: the rows the server sends when PlayerMenu opens the tab.
    /// </summary>
    public class Leaderboard : MonoBehaviour
    {
        [SerializeField]
        private Text m_rowsText;

        private void OnEnable()
        {
            EventManager.Attach<ServerManager.LeaderboardLoadedEvent>(OnLeaderboardLoaded);
            m_rowsText.text = "Loading...";
        }

        private void OnDisable()
        {
            EventManager.Detach<ServerManager.LeaderboardLoadedEvent>(OnLeaderboardLoaded);
        }

        private void OnLeaderboardLoaded(ServerManager.LeaderboardLoadedEvent e)
        {
            // Cleared first, so a second event replaces the rows instead of appending to them.
            m_rowsText.text = string.Empty;
            foreach (PlayerData.LeaderBoardItem item in e.leaderboard)
            {
                m_rowsText.text += item.rank + ". " + item.name + " - " + item.rating + "\n";
            }
        }
    }
}
