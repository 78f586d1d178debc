/*
 * Set fills the four texts and stores both callbacks. OnYes and OnNo call Close first and only
 * then run their callback, which may be null. A callback that opens another popup therefore does
 * so after this one has been closed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    /// <summary>
    /// A popup with two buttons, each with its callback; either closes it.
    /// </summary>
    public class YesNoPopup : Popup
    {
        [SerializeField]
        private Text m_titleText;
        [SerializeField]
        private Text m_messageText;
        [SerializeField]
        private Text m_yesText;
        [SerializeField]
        private Text m_noText;

        private Action m_yes;
        private Action m_no;

        public void Set(string title, string message, string yes, string no, Action yesCallback, Action noCallback)
        {
            m_titleText.text = title;
            m_messageText.text = message;
            m_yesText.text = yes;
            m_noText.text = no;
            m_yes = yesCallback;
            m_no = noCallback;
        }

        public void OnYes()
        {
            Close();
            if (m_yes != null)
            {
                m_yes();
            }
        }

        public void OnNo()
        {
            Close();
            if (m_no != null)
            {
                m_no();
            }
        }
    }
}
