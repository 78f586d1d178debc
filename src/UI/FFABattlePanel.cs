using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The fleet battle: waits for the server's results, then shows each fleet's target and ships
    /// alive, gives the rewards and shows the cooldown before the next battle.
    /// </summary>
    public class FFABattlePanel : MonoBehaviour
    {
        [SerializeField]
        private Text m_resultsText;
        [SerializeField]
        private Text m_rewardText;
        [SerializeField]
        private Text m_cooldownText;

        private bool m_shown;

        /// <summary>
        /// Opened right before EnterFFABattle, which clears the last battle's results.
        /// </summary>
        private void OnEnable()
        {
            m_shown = false;
            m_resultsText.text = "Fleet battle in progress...";
            m_rewardText.text = string.Empty;
        }

        private void Update()
        {
            if (!m_shown && ServerManager.Instance.ffaBattleResultsReceived)
            {
                m_shown = true;
                ShowResults(ServerManager.Instance.ffaBattleResultData);
            }
            m_cooldownText.text = Cooldown();
        }

        private void ShowResults(ServerManager.FFADataTorlevik data)
        {
            m_resultsText.text = string.Empty;
            foreach (ServerManager.FFADataTorlevik.FFAReplayTorlevik fleet in data.replay)
            {
                m_resultsText.text += fleet.nickname + " attacked " + fleet.target + ": " + fleet.ships.Count(s => s.alive) + "/" + fleet.ships.Count + " ships alive\n";
            }
            PlayerData.AddExperience(data.xpReward);
            PlayerData.hardCurrency += data.hardReward;
            m_rewardText.text = "+" + data.xpReward + " XP, +" + data.hardReward + " crystals";
        }

        public void Back()
        {
            PlayerMenu.Instance.GoToFFA();
        }

        public static string Cooldown()
        {
            return PlayerData.FFATimer > 0f ? "Next fleet battle in " + TimeSpan.FromSeconds(Mathf.Floor(PlayerData.FFATimer)).ToString(@"hh\:mm\:ss") : "Fleet battle ready";
        }
    }
}
