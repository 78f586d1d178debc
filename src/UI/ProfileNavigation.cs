/*
 * Switches between a profile tab and a stats tab. Each GoTo method first resets both tab buttons
 * and hides both panels through DisableAll, then marks one button active, shows its panel and
 * refreshes its contents. Start opens the profile tab.
 */
using UnityEngine;

namespace UI
{
    public class ProfileNavigation : MonoBehaviour
    {

        [SerializeField]
        private Profile m_profile;
        [SerializeField]
        private ProfileStats m_stats;

        [SerializeField]
        private UnityEngine.UI.Image m_profileButton;
        [SerializeField]
        private UnityEngine.UI.Image m_statsButton;
        [SerializeField]
        private UnityEngine.Sprite m_activeButtonSprite;
        [SerializeField]
        private UnityEngine.Sprite m_inactiveButtonSprite;


        // Use this for initialization
        void Start()
        {
            GoToProfile();
        }

        public void GoToProfile()
        {
            DisableAll();
            m_profileButton.sprite = m_activeButtonSprite;
            m_profile.gameObject.SetActive(true);
            // Stats are refreshed on every visit, so the tab shows current PlayerData rather than
            // the values from scene load.
            m_profile.UpdateStats();
        }

        public void GoToStats()
        {
            DisableAll();
            m_statsButton.sprite = m_activeButtonSprite;
            m_stats.gameObject.SetActive(true);
            m_stats.UpdateStats();
        }

        private void DisableAll()
        {
            m_profileButton.sprite = m_inactiveButtonSprite;
            m_statsButton.sprite = m_inactiveButtonSprite;
            m_profile.gameObject.SetActive(false);
            m_stats.gameObject.SetActive(false);
        }
    }
}
