/*
 * Announces an unlocked ship blueprint with its sprite and localized name, and records the name
 * under the NewShip PlayerPrefs key.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Popup
{
    /// <summary>
    /// Blueprint unlock popup.
    /// </summary>
    public class BlueprintUnlockPopup : Popup {

        [SerializeField]
        private Text m_shipnameText;
        [SerializeField]
        private Image m_shipimage;

        public Data.Blueprint blueprint;

        /// <summary>
        /// blueprint must be assigned before Start runs. The sprite loaded here is released through
        /// ShipSpriteCache in Close.
        /// </summary>
        void Start() {
            m_shipimage.sprite = ShipSpriteCache.Load(blueprint.name, null, m_shipimage);
            m_shipnameText.text = Localizer.Instance.Convert(blueprint.bpName);
            PlayerPrefs.SetString("NewShip", blueprint.bpName);
        }

        public override void Close()
        {
            ShipSpriteCache.UnloadSprite(m_shipimage.sprite);
            base.Close();
        }
    }
}
