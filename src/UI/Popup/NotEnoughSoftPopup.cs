/*
 * Shows a soft and a hard amount as plain numbers. Accepting closes the popup and then runs
 * callback, which must be set beforehand.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class NotEnoughSoftPopup : Popup
    {
        [SerializeField]
        Text m_softText;

        [SerializeField]
        Text m_hardText;

        public Action callback;

        public void SetAmounts(long soft, long hard)
        {
            m_softText.text = soft.ToString();
            m_hardText.text = hard.ToString();
        }

        public void AcceptAndUseHard()
        {
            Close();
            callback();
        }
    }
}
