using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    /// <summary>
    /// Sums up the battles fought while the player was away.
    /// </summary>
    public class RetentionPopup : Popup
    {
        [SerializeField]
        private Text m_text;

        public int wins;
        public int losses;
        public long softCount;

        private void Start()
        {
            m_text.text = "Victories: " + wins + "\nDefeats: " + losses + "\nReward: " + TextNumberDotDivider.Convert(softCount.ToString());
        }
    }
}
