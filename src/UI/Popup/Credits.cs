/*
 * Rolls the credits text loaded from Resources by moving the scroll position down each frame, and
 * closes the popup once the position passes -1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class Credits : Popup
	{
		[SerializeField]
		ScrollRect m_scrollRect;

		[SerializeField]
		Text m_text;

		bool m_scrolling = true;
		float m_scrollPos = 1.5f;

		[SerializeField]
		float m_scrollTime = 2f;

		/// <summary>
		/// The position falls by 1 / m_scrollTime per second, so going from StartRolling's 2 down
		/// to -1 takes three scroll times: 6 seconds at the default of 2.
		/// </summary>
		void Update()
		{
			if (m_scrolling)
			{
				if (m_scrollPos > -1f)
				{
					m_scrollPos -= Time.deltaTime / m_scrollTime;
					m_scrollRect.normalizedPosition = new Vector2(0f, m_scrollPos);
				}
				else
				{
					Close();
				}
			}
		}

		public void StopScrolling()
		{
			m_scrolling = false;
		}

		internal void StartRolling()
		{
			m_text.text = Resources.Load<TextAsset>("credits").text;
			m_scrollPos = 2f;
			m_scrolling = true;
		}
	}
}
