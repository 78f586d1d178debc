/*
 * SetStats sets the starting point, and Animate starts a count that Update advances each frame.
 * Update adds the part of the gain counted so far to the starting experience. It then carries over
 * whole levels by subtracting each level's requirement and fills the circle with what remains.
 * Once the full gain is counted, isDone becomes true. popupQueue then holds one inactive level-up
 * popup per level gained, ready for PopupManager.ShowPopupQueue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    /// <summary>
    /// Counts the experience gain up on the level circle; each level passed queues a level-up
    /// popup.
    /// </summary>
    public class ExperienceCounter : MonoBehaviour
    {
        [SerializeField]
        private Text m_levelText;
        [SerializeField]
        private Image m_circle;
        [SerializeField]
        private GenericPopup m_levelUpPopupPrefab;
        [SerializeField]
        private float m_duration = 1f;

        private long m_gain;
        private long m_experience;
        private int m_level;
        private float m_counted;
        private bool m_animating;

        public bool isDone;
        public Queue<Popup> popupQueue = new Queue<Popup>();

        public void SetStats(long gain, long experience, int level)
        {
            m_gain = gain;
            m_experience = experience;
            m_level = level;
            m_levelText.text = level.ToString();
        }

        public void Animate()
        {
            m_counted = 0f;
            m_animating = true;
            isDone = false;
        }

        private void Update()
        {
            if (!m_animating)
            {
                return;
            }
            // At least 1 point per frame, so a tiny gain still finishes; otherwise the whole gain
            // takes about m_duration seconds. For example, a gain of 600 over 1 s with a 0.016 s
            // frame counts 9.6 per frame.
            float step = Mathf.Max(1f, m_gain * Time.deltaTime / m_duration);
            m_counted = Mathf.Min(m_gain, m_counted + step);
            long experience = m_experience + (long)m_counted;
            long required = Settings.Instance.GetXPRequirementForLevel(m_level + 1);
            while (experience >= required)
            {
                // m_experience is lowered along with experience, so the next frame's m_experience
                // plus the counted amount stays relative to the new level; each requirement must
                // be above 0 for this loop to end.
                m_experience -= required;
                m_level++;
                m_levelText.text = m_level.ToString();
                GenericPopup levelUp = Instantiate(m_levelUpPopupPrefab);
                levelUp.title = "Level up!";
                levelUp.message = "You reached level " + m_level;
                levelUp.buttonText = "OK";
                // Kept inactive here; the popup is shown later through the queue.
                levelUp.gameObject.SetActive(false);
                popupQueue.Enqueue(levelUp);
                experience -= required;
                required = Settings.Instance.GetXPRequirementForLevel(m_level + 1);
            }
            // Fill is the leftover over the next requirement: 250 of 1000 gives a quarter circle.
            m_circle.fillAmount = (float)experience / required;
            if (m_counted >= m_gain)
            {
                m_animating = false;
                isDone = true;
            }
        }
    }
}
