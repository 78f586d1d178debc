/*
 * Drives a power bar: each UpdateMeter call tweens the red bar's fill toward the unused share of
 * the given percentage, greys the bar when gain or use is zero, and flashes it when use exceeds
 * gain and has changed since the previous call. It also writes a percentage label, and keeps only
 * the last use and the flash flag between calls.
 */
using UnityEngine;
using Holoville.HOTween;

public class PowerMeter : NonPersistentSingleton<PowerMeter> 
{
    private const float MAX_FLASH_TIME = 0.3f;

    [SerializeField]
    private UnityEngine.UI.Image m_greenBar;

    [SerializeField]
    private UnityEngine.UI.Image m_redBar;

    [SerializeField]
    private UnityEngine.UI.Image m_indicator;

    [SerializeField]
    private EaseType m_easeType;
    [SerializeField]
    private float m_tweenDuration;
    [SerializeField]
    private float m_tweenDelay;

    [SerializeField]
    private UnityEngine.UI.Text m_text;

    private bool m_flashing;

    private float m_oldUse;

    public void UpdateMeter(float gain, float use, float percentage)
    {
		// NaN becomes 0, but either infinity becomes a full target of 1.
		bool inf = float.IsInfinity(percentage);
		percentage = inf || float.IsNaN(percentage) ? 0 : percentage;

		float target = percentage;
		if (inf) target = 1f;

		if(gain == 0 || use == 0)
        {
            m_redBar.color = Color.gray;
            m_flashing = false;
        }
        else
        {
            // Comparing with the previous use means repeating the same over-budget value does not
            // flash again.
            if(gain < use && use != m_oldUse)
            {
                m_flashing = true;
            }
            else
            {
                m_flashing = false;
            }
            m_redBar.color = Color.red;
        }

        m_oldUse = use;


        HOTween.Kill(m_redBar);
        // The red bar shows the remainder: a target of 0.75 tweens its fill to 0.25.
        HOTween.To(m_redBar, m_tweenDuration, "fillAmount", Mathf.Clamp(1 - target, 0, 1), false, m_easeType, m_tweenDelay);

        if(m_flashing)
        {
            for(int i = 0; i < 3; ++i)
            {
                // Three fade cycles run: fades to alpha 0.1 start 0, 0.6 and 1.2 s after the
                // delay, and each returns to full alpha 0.3 s later.
                HOTween.To(m_redBar, MAX_FLASH_TIME, "color", new Color(1, 0, 0, 0.1f), false, m_easeType, MAX_FLASH_TIME * i * 2 + m_tweenDelay);
                HOTween.To(m_redBar, MAX_FLASH_TIME, "color", new Color(1, 0, 0, 1f), false, m_easeType, MAX_FLASH_TIME * i * 2 + MAX_FLASH_TIME + m_tweenDelay);
            }
        }

        string displayText = (Mathf.Round((target * 100))) + "% (" + use + "/" + gain + ")";
        if (m_text != null)
        {
            if (gain > 0 && use > 0)
                m_text.text = displayText;
            else if (gain > 0)
                m_text.text = "INF";
            else
                m_text.text = "0%";
        }
    }

    public float powerIndicatorRotation
    {
        set
        {
            m_indicator.transform.rotation = Quaternion.Euler(0, 0, -value);
        }
    }
}
