/*
 * Drives the main menu as a set of mutually exclusive panels. Each panel-switching GoTo method
 * first calls DisableAll, which destroys shipyard ships, hides every panel and resets every tab
 * icon, then shows one panel and marks its tab active. Start opens the shipyard, applies tutorial
 * limits to the buttons and queues one-off popups for retention battle results, a rating request
 * and a finished daily quest. Update counts down the shared free-for-all timer and turns Escape
 * into a return to the shipyard. Resuming the app after the tutorial reaches Build3 either logs in
 * again behind closing doors or just refreshes server timers.
 */
using Data;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;
using UI.Popup;
using Utils;

namespace UI
{
    public class PlayerMenu : NonPersistentSingleton<PlayerMenu>
    {
        [SerializeField]
        GameObject m_techTree;
        [SerializeField]
        GameObject m_social;
        [SerializeField]
        GameObject m_leaderboards;
        [SerializeField]
        GameObject m_profile;
        [SerializeField]
        GameObject m_options;
        [SerializeField]
        GameObject m_menuBar;
        [SerializeField]
        GameObject m_ffa;
        [SerializeField]
        GameObject m_ffaBattle;

        [SerializeField]
        ShipyardUI m_shipyard;

        [SerializeField]
        RectTransform m_mainBarTransform;

        [SerializeField]
        RetentionPopup m_retentionPopupPrefab;

        [SerializeField]
        Button m_profileButton;

        [SerializeField]
        Button m_shipyardButton;

        [SerializeField]
        Button m_socialButton;

        [SerializeField]
        Button m_leaderboardButton;

        /// <summary>
        /// The tech-tree tab button used by SetupButtons, GoToTechTree, DisableAll and
        /// OnlyShipyardInteractable.
        /// </summary>
        [SerializeField]
        Button m_teachTreeButton;

        [SerializeField]
        Button m_optionsButton;

        [SerializeField]
        Button m_techTreeButton;

        [SerializeField]
        Button m_ffaButton;

        [SerializeField]
        Sprite m_profileActive;

        [SerializeField]
        Sprite m_profileInactive;

        [SerializeField]
        Sprite m_shipyardActive;

        [SerializeField]
        Sprite m_shipyardInactive;

        [SerializeField]
        Sprite m_socialActive;

        [SerializeField]
        Sprite m_socialInactive;

        [SerializeField]
        Sprite m_leaderboardActive;

        [SerializeField]
        Sprite m_leaderboardInactive;

        [SerializeField]
        Sprite m_techTreeActive;

        [SerializeField]
        Sprite m_techTreeInactive;

        [SerializeField]
        Sprite m_optionsActive;

        [SerializeField]
        Sprite m_optionsInactive;

        [SerializeField]
        Sprite m_ffaActive;

        [SerializeField]
        Sprite m_ffaInactive;

        /// <summary>
        /// Opens the shipyard and applies the tutorial button limits before any popup is queued.
        /// </summary>
        void Start () 
        {
            GoToShipyard();
            SetupButtons();

            // check if user needs retention battle popup


            int battlesWon = 0;
            int battlesLost = 0;
            long retentionCoins = 0;
            long retentionXP = 0;
            // Tallies the server's retention battles. A popup appears only if at least one battle
            // exists, and it shows wins, losses and the summed coin reward.
            foreach(RetentionBattleData battleData in ServerManager.Instance.retentionBattles)
            {
                if(battleData.result) {
                    battlesWon += 1;
                } else {
                    battlesLost += 1;
                }
                retentionCoins += battleData.rewardMoney;
                retentionXP += battleData.rewardXP;
            }  
            if(battlesWon > 0 || battlesLost > 0) {
                RetentionPopup p = Instantiate(m_retentionPopupPrefab);
                p.wins = battlesWon;
                p.losses = battlesLost;
                p.softCount = retentionCoins;
                PopupManager.Instance.ShowCustomPopup(p);
            }

            // check if maybe it's time for first rating popup
            if(PlayerData.playerLevel >= 9 && !PlayerPrefs.HasKey("RatePopupSeen")) {
                // Reached at player level 9 or above. The PlayerPrefs key is written before the
                // popup is shown, so the popup never appears again even if dismissed; accepting
                // opens the store page through OpenAndroidLink.
                PlayerPrefs.SetInt("RatePopupSeen", 1);
                PopupManager.Instance.ShowRateGamePopup(Localizer.Instance.Convert("%RATE_TITLE%"), Localizer.Instance.Convert("%RATE_MESSAGE%"), Localizer.Instance.Convert("%RATE_OK%"), Localizer.Instance.Convert("%RATE_NO%"), OpenAndroidLink, null);
            }

            // ShowDailyComplete clears this flag, so the reward popup is shown once per
            // completion.
            if (DailyQuest.dailyComplete)
            {
                ShowDailyComplete();
            }
        }

        /// <summary>
        /// The server has already added the daily quest's rewards; they are added here too, after
        /// the popup has taken the experience and level to count up from.
        /// </summary>
        void ShowDailyComplete()
        {
            // Cleared first so that a later Start does not show or credit the same rewards again.
            DailyQuest.dailyComplete = false;
            PopupManager.Instance.ShowDailyComplete(DailyQuest.rewardHard, DailyQuest.rewardSoft, DailyQuest.rewardXP);
            PlayerData.softCurrency += DailyQuest.rewardSoft;
            PlayerData.hardCurrency += DailyQuest.rewardHard;
            PlayerData.AddExperience(DailyQuest.rewardXP);
            // The hard-currency gain popup and the analytics event fire only when the quest paid
            // hard currency.
            if (DailyQuest.rewardHard > 0)
            {
                PopupManager.Instance.ShowHardCurrencyGain(DailyQuest.rewardHard);
                AnalyticsManager.Instance.TrackHardGain("dailyQuest", null, DailyQuest.rewardHard);
            }
        }

        /// <summary>
        /// Used as the accept action of the rating popup in Start.
        /// </summary>
        public void OpenAndroidLink() {
            Application.OpenURL("market://details?id=com.melrenix.stardom");
        }

        public void OpenIosLink() {
            // itms-apps://itunes.apple.com/app/id<YOUR_APP_ID>
            Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_ID");
        }

        /// <summary>
        /// FFATimer drops by the frame time every frame, whichever panel is open, and nothing here
        /// stops it going below zero.
        /// </summary>
        void Update()
        {
            PlayerData.FFATimer -= Time.deltaTime;
            // Escape returns to the shipyard only from other panels, and not while loading or
            // while the free-for-all battle is active. Open closable popups are closed first.
            if (Input.GetKeyDown(KeyCode.Escape) && (m_shipyard == null || !m_shipyard.gameObject.activeSelf)) 
            {
                if (!(PopupManager.Instance.IsLoading() || m_ffaBattle.activeSelf)) 
                {
                    PopupManager.Instance.CloseAllClosable();
                    GoToShipyard();
                }
            }
        }

        /// <summary>
        /// Acts only once the tutorial has reached Build3 and only on resume (pauseStatus false),
        /// and not while the shipyard is showing with isBuildDeactive false. If the shop is open or
        /// a Facebook login is in progress, it only refreshes timers; otherwise the doors close and
        /// OnDoorsClosed logs in again.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (FirstTimeFlow.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.Build3)
            {
                if ((m_shipyard == null || !m_shipyard.gameObject.activeSelf || m_shipyard.isBuildDeactive()) && !pauseStatus)
                {
                    if (!ShopPopup.shopOpen && !ServerManager.Instance.fbLoginGoingOn)
                    {
                        Doors.Instance.CloseWithCallback(OnDoorsClosed);
                    }
                    else
                    {
                        ServerManager.Instance.FetchTimers();
                    }
                }
            }
        }

        /// <summary>
        /// Login waits until the doors have finished closing.
        /// </summary>
        void OnDoorsClosed()
        {
            ServerManager.Instance.Login();
        }

        /// <summary>
        /// When the main menu is not interactable, five tab buttons are locked and the tech-tree
        /// button follows the flow's isTechTreeButtonInteractable; when it is interactable, no
        /// button is changed here. The menu bar is hidden when not visible and is never re-shown by
        /// this method.
        /// </summary>
        public void SetupButtons()
        {
            FirstTimeFlow.FlowData fd = FirstTimeFlow.Instance.data;

            if (!fd.isMainMenuInteractable)
            {
                m_profileButton.interactable = false;
                m_shipyardButton.interactable = false;
                m_socialButton.interactable = false;
                m_leaderboardButton.interactable = false;
                m_teachTreeButton.interactable = false;
                m_optionsButton.interactable = false;
                m_teachTreeButton.interactable = fd.isTechTreeButtonInteractable;
            }

            Debug.Log("fd main menu "+ fd.isMainMenuVisible);
            if (!fd.isMainMenuVisible)
            {
                m_menuBar.SetActive(false);
                Debug.Log("setting hiding");
            }
        }

        /// <summary>
        /// Reruns ResetFrameLateHack and the module picker setup on every entry, after DisableAll
        /// has destroyed the shipyard's ships.
        /// </summary>
        public void GoToShipyard()
        {
            DisableAll();
            m_shipyard.gameObject.SetActive(true);
            m_shipyard.ResetFrameLateHack();
            ModulePicker.Instance.Setup();
            m_shipyardButton.GetComponent<Image>().sprite = m_shipyardActive;
        }

        public void GoToTechTree()
        {
            DisableAll();
            m_techTree.gameObject.SetActive(true);

            FirstTimeFlow.FlowData fd = FirstTimeFlow.Instance.data;

            // Tutorial hook, skipped when the flow has not set it.
            if (fd.OnEnterTechTree != null)
            {
                fd.OnEnterTechTree();
            }
            m_teachTreeButton.GetComponent<Image>().sprite = m_techTreeActive;
        }


        public void GoToSocial()
        {
            DisableAll();
            m_social.gameObject.SetActive(true);
            m_socialButton.GetComponent<Image>().sprite = m_socialActive;
        }


        public void GoToLeaderboards()
        {
            // The leaderboard load is requested before the panel is shown.
            ServerManager.Instance.LoadLeaderboard();
            DisableAll();
            m_leaderboards.gameObject.SetActive(true);
            m_leaderboardButton.GetComponent<Image>().sprite = m_leaderboardActive;
        }


        public void GoToFFA()
        {
            DisableAll();
            m_ffa.gameObject.SetActive(true);
            m_ffaButton.GetComponent<Image>().sprite = m_ffaActive;
        }


        /// <summary>
        /// Sets no tab sprite, so every tab icon stays inactive during the battle. Update also
        /// blocks Escape while this panel is active.
        /// </summary>
        public void GoToFFABattle()
        {
            DisableAll();
            m_ffaBattle.gameObject.SetActive(true);
        }


        public void GoToProfile()
        {
            DisableAll();
            m_profile.gameObject.SetActive(true);
            m_profileButton.GetComponent<Image>().sprite = m_profileActive;
        }


        public void GoToOptions()
        {
            DisableAll();
            m_options.gameObject.SetActive(true);
            m_optionsButton.GetComponent<Image>().sprite = m_optionsActive;
        }

        /// <summary>
        /// Opens the shop as a popup over the current panel, without calling DisableAll.
        /// </summary>
        public void GoToShop()
        {
            PopupManager.Instance.ShowShop();
        }

        /// <summary>
        /// Shared reset for every panel switch. Ships are destroyed through the ShipyardUI
        /// singleton even when the shipyard is already hidden.
        /// </summary>
        void DisableAll()
        {
            NonPersistentSingleton<ShipyardUI>.Instance.DestroyShips();
            m_shipyard.gameObject.SetActive(false);
            m_techTree.gameObject.SetActive(false);
            m_social.gameObject.SetActive(false);
            m_leaderboards.gameObject.SetActive(false);
            m_profile.gameObject.SetActive(false);
            m_options.gameObject.SetActive(false);
            m_ffa.gameObject.SetActive(false);
            m_ffaBattle.gameObject.SetActive(false);

            m_optionsButton.GetComponent<Image>().sprite = m_optionsInactive;
            m_shipyardButton.GetComponent<Image>().sprite = m_shipyardInactive;
            m_teachTreeButton.GetComponent<Image>().sprite = m_techTreeInactive;
            m_socialButton.GetComponent<Image>().sprite = m_socialInactive;
            m_leaderboardButton.GetComponent<Image>().sprite = m_leaderboardInactive;
            m_profileButton.GetComponent<Image>().sprite = m_profileInactive;
            m_optionsButton.GetComponent<Image>().sprite = m_optionsInactive;
            m_ffaButton.GetComponent<Image>().sprite = m_ffaInactive;

            FirstTimeFlow.FlowData fd = FirstTimeFlow.Instance.data;
            // A running slot-purchase highlight is stopped on any panel switch once the player is
            // level 3 or above.
            if (PlayerData.playerLevel >= 3 && fd.highlightSlotPurchase) 
            {
                NonPersistentSingleton<FTFHighlighter>.Instance.StopHighlight();
            }
        }

        public void HideMenuBar()
        {
            // Tweens the bar's anchored position to y 200 over half a second; ShowMenuBar tweens
            // it back to y -108.5 over the same time.
            HOTween.To(m_mainBarTransform, 0.5f, "anchoredPosition", new Vector2(0f, 200f));
        }

        public void ShowMenuBar()
        {
            HOTween.To(m_mainBarTransform, 0.5f, "anchoredPosition", new Vector2(0f, -108.5f));
        }

        /// <summary>
        /// Enables the shipyard button and locks the tech-tree button; all other buttons keep their
        /// state.
        /// </summary>
        internal void OnlyShipyardInteractable()
        {
            m_shipyardButton.interactable = true;
            m_teachTreeButton.interactable = false;
        }

        internal void DisableShipyardInteractable()
        {
            m_shipyardButton.interactable = false;
        }
    }
}
