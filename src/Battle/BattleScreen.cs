using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The versus intro before a battle: both players' and ships' names.
/// </summary>
public class BattleIntro : NonPersistentSingleton<BattleIntro>
{
    [SerializeField]
    private Text m_enemyShipText;
    [SerializeField]
    private Text m_enemyClassText;
    [SerializeField]
    private Text m_playerShipText;
    [SerializeField]
    private Text m_playerClassText;
    [SerializeField]
    private Text m_enemyNameText;
    [SerializeField]
    private Text m_playerNameText;

    public void Init(string enemyShip, string enemyClass, string playerShip, string playerClass, string enemyName, string playerName)
    {
        m_enemyShipText.text = enemyShip;
        m_enemyClassText.text = enemyClass;
        m_playerShipText.text = playerShip;
        m_playerClassText.text = playerClass;
        m_enemyNameText.text = enemyName;
        m_playerNameText.text = playerName;
        UI.Doors.Instance.Open();
    }
}

/// <summary>
/// Keeps the two main ships in view.
/// </summary>
public class BattleCameraController : NonPersistentSingleton<BattleCameraController>
{
    [SerializeField]
    private Camera m_camera;

    private Ship[] m_ships = new Ship[0];

    public void SetShips(Ship[] ships)
    {
        m_ships = ships;
    }

    private void Update()
    {
        Vector3 centre = Vector3.zero;
        int count = 0;
        foreach (Ship ship in m_ships)
        {
            if (ship != null)
            {
                centre += ship.transform.position;
                count++;
            }
        }
        if (count > 0)
        {
            centre = centre * (1f / count);
            m_camera.transform.position = new Vector3(centre.x, centre.y, -15f);
        }
    }
}

/// <summary>
/// A tip after a defeat, about the category of module that dealt the final damage.
/// </summary>
public class TipManager : NonPersistentSingleton<TipManager>
{
    private static readonly Dictionary<ModuleCategories, string> ms_tips = new Dictionary<ModuleCategories, string>
    {
        { ModuleCategories.Ballistic, "Armor stops ballistic shots best." },
        { ModuleCategories.Energy, "Shields absorb energy weapons." },
        { ModuleCategories.Missile, "Shields and armor both soften missile hits." },
    };

    public string GetTip(ModuleCategories category)
    {
        string tip;
        return ms_tips.TryGetValue(category, out tip) ? tip : "Keep your guns protected: a ship without guns loses.";
    }
}

/// <summary>
/// The result of a battle: won or lost, why, the gains and the rating change. The panel is
/// hidden until SetStats, so the popup itself stays findable.
/// </summary>
public class BattleResultPopup : NonPersistentSingleton<BattleResultPopup>
{
    [SerializeField]
    private GameObject m_panel;
    [SerializeField]
    private Text m_resultText;
    [SerializeField]
    private Text m_reasonText;
    [SerializeField]
    private Text m_rewardText;
    [SerializeField]
    private Text m_ratingText;
    [SerializeField]
    private Text m_tipText;
    [SerializeField]
    private Button m_okButton;
    [SerializeField]
    private Button m_sellButton;
    [SerializeField]
    private Text m_sellText;
    [SerializeField]
    private Text m_emptiedText;

    public void SetStats(bool won, string enemy, string reason, int level, long exp, long expGain, int soft, int hard, int softGain, int hardGain, int rating, int newRating, int enemyRating, string tip)
    {
        m_panel.SetActive(true);
        m_resultText.text = (won ? "Victory" : "Defeat") + " against " + enemy;
        m_reasonText.text = reason;
        m_rewardText.text = "Level " + level + "  XP +" + expGain + "  Soft +" + softGain + "  Hard +" + hardGain;
        m_ratingText.text = "Rating " + rating + " -> " + newRating + " (enemy " + enemyRating + ")";
        m_tipText.text = tip;
    }

    /// <summary>
    /// On a level-up the OK waits while the new level is shown, and until each blueprint that
    /// the new level unlocks has been shown and closed.
    /// </summary>
    public void DisableOkButton()
    {
        m_okButton.interactable = false;
        m_rewardText.text += "  Level up!";
        var unlocks = new List<UI.Popup.BlueprintUnlockPopup>();
        foreach (Data.Blueprint blueprint in Data.BlueprintDatabase.Instance.values)
        {
            if (blueprint.requiredLevel == PlayerData.playerLevel)
            {
                unlocks.Add(UI.Popup.PopupManager.Instance.ShowBlueprintUnlock(blueprint));
            }
        }
        StartCoroutine(EnableOkLater(unlocks));
    }

    private IEnumerator EnableOkLater(List<UI.Popup.BlueprintUnlockPopup> unlocks)
    {
        yield return new WaitForSeconds(2f);
        while (unlocks.Exists(popup => popup != null))
        {
            yield return null;
        }
        m_okButton.interactable = true;
    }

    public void OnOk()
    {
        BattleManager.Instance.ExitBattle();
    }

    /// <summary>
    /// The sale the server allowed after the battle, and the emptied ship, as BattleManager keeps
    /// them once the reward is in.
    /// </summary>
    private void Update()
    {
        BattleManager battle = BattleManager.Instance;
        m_sellButton.gameObject.SetActive(battle.canSellLastShip);
        m_sellText.text = battle.canSellLastShip ? "Sell your ship for " + battle.lastShipSellHardReward + " hard" : string.Empty;
        m_emptiedText.text = battle.shipEmptied ? "Your ship was emptied: +" + battle.shipEmptyHard + " hard" : string.Empty;
    }

    /// <summary>
    /// Takes the offered sale of the battle's ship.
    /// </summary>
    public void SellShip()
    {
        BattleManager.Instance.canSellLastShip = false;
        ServerManager.Instance.SellShip(BattleManager.Instance.canSellSlot, null);
    }
}
