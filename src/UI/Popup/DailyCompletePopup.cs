/*
 * Shows daily-quest currency rewards and animates the experience gain. Once the animation is done,
 * it hands any popups the counter queued to PopupManager.
 */
using System;
using Data;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace UI.Popup
{
    public class DailyCompletePopup : Popup {
        [SerializeField]
        Text m_softCount;

        [SerializeField]
        Text m_hardCount;
        
        [SerializeField]
        ExperienceCounter m_experienceCounter;

        /// <summary>
        /// The counter starts from PlayerData's experience and level at call time, so callers
        /// invoke this before adding the reward experience.
        /// </summary>
        public void SetRewards(int hard, int soft, long exp) {

            m_softCount.text = TextNumberDotDivider.Convert(soft.ToString());
            m_hardCount.text = TextNumberDotDivider.Convert(hard.ToString());

            m_experienceCounter.SetStats(exp, PlayerData.playerExperience, PlayerData.playerLevel);
            m_experienceCounter.Animate();

            StartCoroutine(WaitForCounter());
        }

        /// <summary>
        /// Checks for completion every 0.1 seconds rather than every frame.
        /// </summary>
        IEnumerator WaitForCounter() 
        {
            while(!m_experienceCounter.isDone) {
                yield return new WaitForSeconds(0.1f);
            }

            if(m_experienceCounter.popupQueue.Count > 0) {
                PopupManager.Instance.ShowPopupQueue(m_experienceCounter.popupQueue);
            }
        }
    }
}
