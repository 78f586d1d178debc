/*
 * Shows a title for m_showTime seconds. ShowPopup sets the text, activates it and starts the
 * timer, and Update counts the timer down and hides the title when it reaches zero. A new call
 * while a title is showing replaces it and restarts the full time.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an unlocked achievement's title for a moment.
/// </summary>
public class AchievementPopupper : BehaviourSingleton<AchievementPopupper>
{
    [SerializeField]
    private Text m_title;
    [SerializeField]
    private float m_showTime = 3f;

    private float m_timer;

    public void ShowPopup(string title)
    {
        m_title.text = title;
        m_title.gameObject.SetActive(true);
        m_timer = m_showTime;
    }

    private void Update()
    {
        // A timer at or below zero means nothing is showing, so the title is hidden only once.
        if (m_timer > 0f)
        {
            m_timer -= Time.deltaTime;
            if (m_timer <= 0f)
            {
                m_title.gameObject.SetActive(false);
            }
        }
    }
}
