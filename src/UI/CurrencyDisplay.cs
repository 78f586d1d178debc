using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The player's soft and hard currency, as PlayerData holds them.
    /// </summary>
    public class CurrencyDisplay : MonoBehaviour
    {
        [SerializeField]
        private Text m_softText;
        [SerializeField]
        private Text m_hardText;

        private void Update()
        {
            m_softText.text = "Soft " + PlayerData.softCurrency;
            m_hardText.text = "Hard " + PlayerData.hardCurrency;
        }
    }
}
