/*
 * Plays a normal or an invalid button sound when a Button on the same object is clicked, chosen by
 * its interactable state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Audio
{
	public class AudioEventTrigger : MonoBehaviour, IPointerClickHandler
	{
		private Button m_button;
		private bool m_buttonWasInteractable;

		private void Start()
		{
			m_button = GetComponent<Button>();
		}

		/// <summary>
		/// The click handler reads this cached value, the state as of the last Update, rather than
		/// the live one.
		/// </summary>
		private void Update()
		{
			if (m_button != null)
			{
				m_buttonWasInteractable = m_button.interactable;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (m_button != null)
			{
				if (m_buttonWasInteractable)
				{
					BehaviourSingleton<UIAudio>.Instance.PlayButton();
				}
				else
				{
					BehaviourSingleton<UIAudio>.Instance.PlayButtonInvalid();
				}
			}
		}
	}
}
