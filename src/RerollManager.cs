/*
 * Runs the pre-battle screen, where the player sees an enemy, may pay to reroll it, and enters
 * battle either by button or when a countdown ends. Start either jumps straight to a scripted
 * first battle or requests the first enemy through Reroll. Each Reroll attaches a one-shot
 * EnemyShipLoaded listener and asks ServerManager for a ship. OnEnemyShipLoaded then builds the
 * ship, shows its strongest offense and defense, frames the camera and starts the countdown.
 * Update runs the countdown and gates the reroll button on currency, and StartBattle sends the
 * battle event at most once.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using Data;
using Utils;
using Holoville.HOTween;

public class RerollManager : NonPersistentSingleton<RerollManager> {

    [SerializeField]
    private Ship m_shipPrefab;

	[SerializeField]
	private UnityEngine.UI.Image m_offenseImage;
	[SerializeField]
	private UnityEngine.UI.Image m_defenseImage;
    [SerializeField]
    private UnityEngine.UI.Image m_timerProgressImage;

    [SerializeField]
    private UnityEngine.UI.Text m_rerollCostText;
    [SerializeField]
    private UnityEngine.UI.Text m_enemyNameText;
    [SerializeField]
    private UnityEngine.UI.Text m_enemyClassText;
    [SerializeField]
    private UnityEngine.UI.Text m_defenseText;
    [SerializeField]
    private UnityEngine.UI.Text m_offsenseText;

    [SerializeField]
    private GameObject m_loadingGraphic;
    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private UnityEngine.UI.Button m_rerollButton;
    [SerializeField]
    private UnityEngine.UI.Button m_fightButton;
    [SerializeField]
    private UnityEngine.UI.Button m_shopButton;

    [SerializeField]
    private Camera m_camera;

    /// <summary>
    /// Seconds before the battle starts by itself; also the divisor that turns the remaining time
    /// into the timer bar's fill.
    /// </summary>
    [SerializeField]
    private float m_countDownAmount = 5f;
    /// <summary>
    /// Cleared by the first StartBattle, so the fight button and the countdown together still send
    /// only one battle event.
    /// </summary>
    private bool m_canStartBattle = true;

    private Shipyard.SlotData m_playerData;
    private Shipyard.SlotData m_enemyData;

    private float m_countDownTime;
    /// <summary>
    /// Set from each loaded enemy. It is 0 until the first load, and the first Reroll passes
    /// isFirst to skip the price check.
    /// </summary>
    private int m_rerollPrice;
    private int m_battleSlot;
    private bool m_countingDown;
    /// <summary>
    /// Null while a new enemy loads, which keeps the reroll button disabled in Update.
    /// </summary>
    private Ship m_ship;

    private bool m_isPracticeMatch;

    /// <summary>
    /// Counts only paid rerolls, not the first fetch, and is sent with the battle event.
    /// </summary>
    private int m_rerolls;
    private void Start()
    {
        m_rerolls = 0;
        m_shopButton.interactable = false;
        m_battleSlot = BehaviourSingleton<BattleManager>.Instance.battleSlot;
        m_isPracticeMatch = BehaviourSingleton<BattleManager>.Instance.isPracticeMatch;

        // Before FirstTimeFlow reaches FirstBattleReady, the screen is skipped: the battle starts
        // at once against the ship FirstTimeFlow supplies as JSON, with no fetch and no countdown.
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() < FirstTimeFlow.FlowState.FirstBattleReady)
        {
            EventManager.Send(new BattleManager.StartBattleEvent()
            {
                playerData = BehaviourSingleton<Shipyard>.Instance.GetSlotData(m_battleSlot), 
                enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(BehaviourSingleton<FirstTimeFlow>.Instance.GetBattleShip())
            });
            return;
        }
       
        if(!m_isPracticeMatch)
            UI.Doors.Instance.Open();
        Reroll(true, m_isPracticeMatch);
    }

    private void OnEnemyShipLoaded(ServerManager.EnemyShipLoaded e)
    {
        // Detaching first keeps the listener one-shot; each Reroll attaches it again for its own
        // request.
        EventManager.Detach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
        m_countingDown = true;
        m_loadingGraphic.SetActive(false);

        var slot = BehaviourSingleton<BattleManager>.Instance.battleSlot;
        m_playerData = BehaviourSingleton<Shipyard>.Instance.GetSlotData(slot);
        m_enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(e.enemyJSON);
        m_rerollPrice = e.rerollPrice;
        m_rerollCostText.text = e.rerollPrice.ToString();

        // Only the blueprint name is read from the main ship JSON, to get how many support ships
        // the enemy brings.
        Dictionary<string, object> mainShipDataDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(m_enemyData.main, new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None
        });
        Blueprint bp = BlueprintDatabase.Instance.GetBlueprint((string)mainShipDataDictionary["blueprint"]);
        int supports = bp.supportShipCount;
        
        m_ship = Instantiate(m_shipPrefab);
        m_ship.LoadData(m_enemyData.main, true, true);
        m_enemyNameText.text = m_enemyData.playerName;
        m_enemyClassText.text = Localizer.Instance.Convert(m_ship.GetName());
        m_ship.transform.localPosition = new Vector3(0,0,0);
        m_ship.transform.localRotation = Quaternion.Euler(0,0,180);
        m_ship.isBeingBuilt = false;
        m_ship.HideGrid(true);
        m_ship.LoadGraphics(false, false);

        var moduleDistribution = m_ship.GetModuleDistributionData();
        int energy = moduleDistribution[ModuleCategories.Energy];
        int missile = moduleDistribution[ModuleCategories.Missile];
        int ballistic = moduleDistribution[ModuleCategories.Ballistic];
        int shield = moduleDistribution[ModuleCategories.Shield];
        int armor = moduleDistribution[ModuleCategories.Armor];

        // Each support ship adds its module counts again: 2 supports with 3 energy modules each
        // add 6 energy. The temporary ship is used only for counting and is destroyed at once.
        if (!string.IsNullOrEmpty(m_enemyData.support) && supports > 0)
        {
            Ship support = Instantiate(m_shipPrefab);
            support.LoadData(m_enemyData.support, true, false);
            var supportDistribution = support.GetModuleDistributionData();

            energy += supportDistribution[ModuleCategories.Energy]*supports;
            missile += supportDistribution[ModuleCategories.Missile]*supports;
            ballistic += supportDistribution[ModuleCategories.Ballistic]*supports;
            shield += supportDistribution[ModuleCategories.Shield]*supports;
            armor += supportDistribution[ModuleCategories.Armor]*supports;

            Destroy(support.gameObject);
        }

        // Shields weigh six times as much as armor: 2 shield modules count as 12 and beat 10 armor
        // modules, while a tie shows armor.
        shield *= 6;

        if (armor >= shield)
        {
            m_defenseImage.sprite = ModuleDatabase.Instance.GetCategorySprite(ModuleCategories.Armor);
            m_defenseText.text = ModuleDatabase.Instance.GetLocalizedCategoryName(ModuleCategories.Armor);
        }else
        {
            m_defenseImage.sprite = ModuleDatabase.Instance.GetCategorySprite(ModuleCategories.Shield);
            m_defenseText.text = ModuleDatabase.Instance.GetLocalizedCategoryName(ModuleCategories.Shield);
        }

        // Energy wins ties, then missile. Ballistic shows only when it beats both, so energy 4,
        // missile 4, ballistic 2 shows energy.
        if (energy >= missile && energy >= ballistic)
        {
            m_offenseImage.sprite = ModuleDatabase.Instance.GetCategorySprite(ModuleCategories.Energy);
            m_offsenseText.text = ModuleDatabase.Instance.GetLocalizedCategoryName(ModuleCategories.Energy);
        }else if (missile >= energy && missile >= ballistic)
        {
            m_offenseImage.sprite = ModuleDatabase.Instance.GetCategorySprite(ModuleCategories.Missile);
            m_offsenseText.text = ModuleDatabase.Instance.GetLocalizedCategoryName(ModuleCategories.Missile);
        }else
        {
            m_offenseImage.sprite = ModuleDatabase.Instance.GetCategorySprite(ModuleCategories.Ballistic);
            m_offsenseText.text = ModuleDatabase.Instance.GetLocalizedCategoryName(ModuleCategories.Ballistic);
        }

        // A practice match gets no countdown, so the next Update starts the battle.
        m_countDownTime = m_isPracticeMatch ? 0 : m_countDownAmount;
        m_countingDown = true;
        m_rerollButton.interactable = true;
        m_fightButton.interactable = true;
        m_animator.Play("RerollIconsPopup");

        float x = m_ship.gridSize.x;
        float y = m_ship.gridSize.y;
        // The size fits whichever of width and height needs more room, plus 20%. A 10 by 8 grid on
        // a 0.5625 aspect screen needs 10 / 0.5625 ≈ 17.8 for its width, which is more than 8,
        // giving about 21.3.
        float aspect = (float)Screen.width / Screen.height;
        float heightForWidth = x / aspect;
        float cameraSize = (heightForWidth > y ? heightForWidth : y) * 1.2f;

        m_camera.transform.position = new Vector3(0, -y/3, -15);
        HOTween.To(m_camera, 0.5f, "orthographicSize", cameraSize);
    }

    private void Update()
    {   if(m_countingDown)
        {
            m_countDownTime -= Time.deltaTime;
            // The bar drains from full toward empty as the time runs out.
            m_timerProgressImage.fillAmount = m_countDownTime / m_countDownAmount;

            if(m_countDownTime <= 0)
            {
                // After sending the battle event, this manager destroys its own object, which ends
                // the countdown.
                StartBattle();
                Destroy(gameObject);
            }
        }

        if(m_ship != null)
        {
            // Runs every frame, so it overrides the enabling in OnEnemyShipLoaded whenever
            // hardCurrency is below the current price.
            m_rerollButton.interactable = PlayerData.hardCurrency >= m_rerollPrice;

        }
        else
        {
            m_rerollButton.interactable = false;
        }
    }

    public void StartBattle()
    {
        if (m_canStartBattle)
            EventManager.Send(new BattleManager.StartBattleEvent() { enemyData = m_enemyData, playerData = m_playerData, rerolls = m_rerolls });
        m_canStartBattle = false;
    }

    internal void Reroll(bool isFirst = false, bool instant = false)
    {
        // The first fetch needs no currency; later ones need hardCurrency of at least the current
        // enemy's price, otherwise the call does nothing.
        if (PlayerData.hardCurrency >= m_rerollPrice || isFirst)
        {
            if (!isFirst)
            {
                ++m_rerolls;
            }
            // The countdown pauses while loading, and OnEnemyShipLoaded replaces the time reset
            // below.
            m_countingDown = false;

            Debug.Log("Entering battle with slot " + m_battleSlot);
            EventManager.Attach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
            BehaviourSingleton<ServerManager>.Instance.FetchBattle(m_battleSlot, m_isPracticeMatch, !isFirst, OnError);
            m_countDownTime = m_countDownAmount;

            if (!isFirst)
            {
                // Only a reroll has an earlier enemy to remove; its icons stay hidden until the
                // next load plays RerollIconsPopup.
                Destroy(m_ship.gameObject);
                m_ship = null;
                m_animator.Play("RerollIconsHide");
                BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("Reroll", m_rerollPrice, 0);
            }

            m_rerollButton.interactable = false;
            m_fightButton.interactable = false;
            m_loadingGraphic.SetActive(true);
        }
    }

    /// <summary>
    /// On failure the listener is removed and the player goes back to the shipyard.
    /// </summary>
    private void OnError(string result)
    {
        EventManager.Detach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
        UI.Doors.Instance.CloseAndChangeScene("PlayerMenu");
    }
}
