/*
 * Timed popup announcing the hard currency gained, with a settable icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Popup
{
    public class HardCurrencyGainPopup : TimeoutPopup
    {
        [SerializeField]
        Text m_text;

        [SerializeField]
        Image m_icon;

        public float amount
        {
            set
            {
                // The amount is floored and placed between two localization keys before the whole
                // string is converted, so 12.7 shows as 12.
                m_text.text = Localizer.Instance.Convert("%HARD_CURRENCY_GAIN_A%" + Mathf.FloorToInt(value) + "%HARD_CURRENCY_GAIN_B%");
            }
        }
        public Sprite icon
        {
            set
            {
                m_icon.sprite = value;
            }
        }
    }
}
