/*
 * Flips Settings.Instance.expertModuleView, reports each change to AnalyticsManager and keeps the
 * label in step. The label is also refreshed on every enable, so it shows changes made while the
 * tab was hidden. The credits popup is instantiated and handed to PopupManager before its rolling
 * starts.
 */
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The options tab: the credits and the expert module view switch (read by ModuleInfoPopup).
    /// </summary>
    public class Options : MonoBehaviour
    {
        [SerializeField]
        private Credits m_creditsPrefab;
        [SerializeField]
        private Text m_expertText;

        private void OnEnable()
        {
            ShowExpertView();
        }

        public void ShowCredits()
        {
            Credits credits = Instantiate(m_creditsPrefab);
            PopupManager.Instance.ShowCustomPopup(credits);
            credits.StartRolling();
        }

        public void ToggleExpertView()
        {
            Settings.Instance.expertModuleView = !Settings.Instance.expertModuleView;
            BehaviourSingleton<AnalyticsManager>.Instance.TrackExpertView(Settings.Instance.expertModuleView);
            ShowExpertView();
        }

        private void ShowExpertView()
        {
            m_expertText.text = "Expert module view: " + (Settings.Instance.expertModuleView ? "on" : "off");
        }
    }
}
