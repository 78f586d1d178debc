/*
 * Titled message popup with one button, whose optional callback runs before the popup closes. Text
 * is set through properties, and only the title can be read back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class GenericPopup : Popup {
        
        Action m_callback;

        [SerializeField]
        Text m_titleText;

        [SerializeField]
        Text m_messageText;

        [SerializeField]
        Text m_buttonText;

        public string title {

            get {
               return m_titleText.text;
            }

            set {
                m_titleText.text = value;
            }
        }

        public string message {
            set {
                m_messageText.text = value;
            }
        }

        public string buttonText {
            set {
                m_buttonText.text = value;
            }
        }

        public Action callback {
            get {
                return m_callback;
            }
            set {
                m_callback = value;
            }
        }

        /// <summary>
        /// With a null callback the button just closes the popup.
        /// </summary>
        public void OnButton() {
            if(m_callback != null) {
                m_callback();
            }
            Close();
        }

    }
}
