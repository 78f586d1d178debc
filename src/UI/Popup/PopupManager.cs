/*
 * Every popup goes through ShowCustomPopup, whether it is built here from a serialized prefab or
 * passed in by callers such as Options. ShowCustomPopup parents the popup under this object,
 * activates it and records it in m_open. Popups report back through PopupClosed, which forgets
 * them and, for the current queued popup, shows the next one in the queue. The load popup is a
 * single scene object that is switched on and off rather than instantiated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Popup
{
    /// <summary>
    /// Shows the popups, made from the prefabs the scene gives, as children of this object.
    /// </summary>
    public class PopupManager : BehaviourSingleton<PopupManager>
    {
        [SerializeField]
        private GenericPopup m_okPopupPrefab;
        [SerializeField]
        private GenericPopup m_warningPopupPrefab;
        [SerializeField]
        private YesNoPopup m_yesNoPopupPrefab;
        [SerializeField]
        private YesNoPopup m_ratePopupPrefab;
        [SerializeField]
        private ShopPopup m_shopPrefab;
        [SerializeField]
        private GameObject m_loadPopup;
        [SerializeField]
        private DailyCompletePopup m_dailyCompletePrefab;
        [SerializeField]
        private LeagueUp m_leagueUpPrefab;
        [SerializeField]
        private BlueprintUnlockPopup m_blueprintUnlockPrefab;
        [SerializeField]
        private HardCurrencyGainPopup m_hardCurrencyGainPrefab;

        /// <summary>
        /// Popups shown and not yet reported closed; CloseAllClosable skips entries that compare
        /// equal to null, as destroyed Unity objects do.
        /// </summary>
        private readonly List<Popup> m_open = new List<Popup>();
        /// <summary>
        /// The queue being worked through; with m_queued, the popup from it now shown, this decides
        /// when PopupClosed advances.
        /// </summary>
        private Queue<Popup> m_queue;
        private Popup m_queued;

        public void ShowOkPopup(string title, string message, string button, Action callback)
        {
            ShowGeneric(m_okPopupPrefab, title, message, button, callback);
        }

        /// <summary>
        /// A warning tells that a request is over, so it hides the load popup.
        /// </summary>
        public void ShowWarningPopup(string title, string message, string button, Action callback)
        {
            HideLoadPopup();
            ShowGeneric(m_warningPopupPrefab, title, message, button, callback);
        }

        private void ShowGeneric(GenericPopup prefab, string title, string message, string button, Action callback)
        {
            GenericPopup popup = Instantiate(prefab);
            popup.title = title;
            popup.message = message;
            popup.buttonText = button;
            popup.callback = callback;
            ShowCustomPopup(popup);
        }

        public void ShowYesNoPopup(string title, string message, string yes, string no, Action yesCallback, Action noCallback)
        {
            YesNoPopup popup = Instantiate(m_yesNoPopupPrefab);
            popup.Set(title, message, yes, no, yesCallback, noCallback);
            ShowCustomPopup(popup);
        }

        public void ShowRateGamePopup(string title, string message, string ok, string no, Action okCallback, Action noCallback)
        {
            YesNoPopup popup = Instantiate(m_ratePopupPrefab);
            popup.Set(title, message, ok, no, okCallback, noCallback);
            ShowCustomPopup(popup);
        }

        public void ShowCustomPopup(Popup popup)
        {
            // The one-argument SetParent keeps the popup's world position.
            popup.transform.SetParent(transform);
            popup.gameObject.SetActive(true);
            m_open.Add(popup);
        }

        /// <summary>
        /// Shows the queued popups one after another, the next when the one shown closes.
        /// </summary>
        public void ShowPopupQueue(Queue<Popup> queue)
        {
            // Replaces any queue already in progress; the queue must hold at least one popup,
            // because Dequeue throws on an empty Queue.
            m_queue = queue;
            m_queued = m_queue.Dequeue();
            ShowCustomPopup(m_queued);
        }

        /// <summary>
        /// The counter starts from the player's experience and level, so show this before the
        /// rewards are added.
        /// </summary>
        public void ShowDailyComplete(int hard, int soft, long exp)
        {
            DailyCompletePopup popup = Instantiate(m_dailyCompletePrefab);
            // SetRewards is called only after the popup has been parented and activated.
            ShowCustomPopup(popup);
            popup.SetRewards(hard, soft, exp);
        }

        public void ShowLeagueUp(PlayerData.LeagueData league)
        {
            LeagueUp popup = Instantiate(m_leagueUpPrefab);
            ShowCustomPopup(popup);
            popup.EnterLeague(league.name, null, league);
        }

        public BlueprintUnlockPopup ShowBlueprintUnlock(Data.Blueprint blueprint)
        {
            BlueprintUnlockPopup popup = Instantiate(m_blueprintUnlockPrefab);
            popup.blueprint = blueprint;
            ShowCustomPopup(popup);
            // Returned so the caller can keep working with the popup that is shown.
            return popup;
        }

        public void ShowHardCurrencyGain(int amount)
        {
            HardCurrencyGainPopup popup = Instantiate(m_hardCurrencyGainPrefab);
            popup.amount = amount;
            ShowCustomPopup(popup);
        }

        public void ShowShop()
        {
            ShowCustomPopup(Instantiate(m_shopPrefab));
        }

        public void ShowLoadPopup()
        {
            m_loadPopup.SetActive(true);
        }

        public void HideLoadPopup()
        {
            m_loadPopup.SetActive(false);
        }

        public bool IsLoading()
        {
            // Uses activeSelf, so a load popup under an inactive parent still counts as loading.
            return m_loadPopup.activeSelf;
        }

        /// <summary>
        /// Also drops the popups still queued.
        /// </summary>
        public void CloseAllClosable()
        {
            // With m_queue null, PopupClosed cannot advance a queue, so closing the current queued
            // popup here opens nothing new.
            m_queue = null;
            // Iterates a copy, so m_open can change while popups close.
            foreach (Popup popup in m_open.ToArray())
            {
                if (popup != null && popup.closable)
                {
                    popup.Close();
                }
            }
        }

        public void PopupClosed(Popup popup)
        {
            m_open.Remove(popup);
            // Only closing the popup taken from the queue advances it; when the queue has run out,
            // m_queued keeps pointing at the last one shown.
            if (popup == m_queued && m_queue != null && m_queue.Count > 0)
            {
                ShowPopupQueue(m_queue);
            }
        }
    }
}
