using System.Collections;
using System.Collections.Generic;
using Data;
using ShipBuilding.Modules;
using UI;
using UnityEngine;

/// <summary>
/// The shipyard screen: the ships of the player's slots, built from Shipyard, and the buy UI.
/// </summary>
public class ShipyardUI : NonPersistentSingleton<ShipyardUI>
{
    [SerializeField]
    private Ship m_shipPrefab;
    [SerializeField]
    private GameObject m_buildUI;
    [SerializeField]
    private GameObject m_buyUI;
    [SerializeField]
    private UnityEngine.UI.Text m_buyText;
    [SerializeField]
    private ShipInfoPanel m_infoPanel;
    [SerializeField]
    private ShipPurchaseCategorySelector m_categories;
    [SerializeField]
    private PowerParticle m_powerParticlePrefab;

    private readonly List<Ship> m_ships = new List<Ship>();
    private readonly List<Ship> m_supports = new List<Ship>();
    private List<Blueprint> m_buyList = new List<Blueprint>();
    private int m_shownSlot;

    /// <summary>
    /// Shows the slot the last scene change asked for; a re-login rebuilds the slots.
    /// </summary>
    private void Awake()
    {
        m_shownSlot = Mathf.Max(0, Doors.Instance.slotToOpen);
        EventManager.Attach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
    }

    private void OnDestroy()
    {
        EventManager.Detach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
    }

    private void OnTimersLoaded(ServerManager.TimersLoadedEvent e)
    {
        if (gameObject.activeInHierarchy)
        {
            ResetFrameLateHack();
        }
        else
        {
            Doors.Instance.Open();
        }
    }

    public bool isBuildDeactive()
    {
        return !m_buildUI.activeSelf;
    }

    /// <summary>
    /// Rebuilds the slots' ships a frame later, once the screen is active.
    /// </summary>
    public void ResetFrameLateHack()
    {
        StartCoroutine(BuildShipsNextFrame());
    }

    private IEnumerator BuildShipsNextFrame()
    {
        yield return null;
        BuildShips();
    }

    /// <summary>
    /// Builds every slot's ships, shows the chosen slot and opens the doors.
    /// </summary>
    private void BuildShips()
    {
        DestroyShips();
        Shipyard shipyard = Shipyard.Instance;
        for (int i = 0; i < shipyard.slotsOpen; i++)
        {
            Shipyard.SlotData data = shipyard.GetSlotData(i);
            m_ships.Add(data != null ? CreateShip(data.main) : null);
            m_supports.Add(data != null && !string.IsNullOrEmpty(data.support) ? CreateShip(data.support) : null);
        }
        ShowSlot(m_shownSlot);
        if (!Doors.Instance.IsOpen())
        {
            Doors.Instance.Open();
        }
    }

    private Ship CreateShip(string data)
    {
        Ship ship = Instantiate(m_shipPrefab);
        ship.transform.SetParent(transform);
        ship.LoadData(data);
        return ship;
    }

    /// <summary>
    /// Shows a slot's ships, its info texts, the categories for an empty slot and the ship's power.
    /// </summary>
    public void ShowSlot(int slot)
    {
        m_shownSlot = slot;
        m_buildUI.SetActive(true);
        m_buyUI.SetActive(false);
        for (int i = 0; i < m_ships.Count; i++)
        {
            Show(m_ships[i], i == slot);
            Show(m_supports[i], i == slot);
        }
        Ship ship = GetShip(slot);
        bool locked = slot >= Shipyard.Instance.slotsOpen;
        m_infoPanel.isEmpty = ship == null && !locked;
        m_infoPanel.isLocked = locked;
        m_infoPanel.ship = ship;
        m_categories.gameObject.SetActive(ship == null && !locked);
        UpdatePower(ship);
    }

    private static void Show(Ship ship, bool shown)
    {
        if (ship != null)
        {
            ship.gameObject.SetActive(shown);
        }
    }

    /// <summary>
    /// The meter shows the ship's power generation over its use; each power module sends a particle to it.
    /// </summary>
    private void UpdatePower(Ship ship)
    {
        float gain = 0f;
        float use = 0f;
        if (ship != null)
        {
            foreach (Module m in ship.modules)
            {
                gain += m.powerGeneration;
                use += m.powerUsage;
                if (m.powerGeneration > 0f)
                {
                    Instantiate(m_powerParticlePrefab, m.transform.position, Quaternion.identity);
                }
            }
        }
        PowerMeter.Instance.UpdateMeter(gain, use, gain / use);
    }

    /// <summary>
    /// Sends the shown slot's ship to battle; an empty or locked slot only plays the invalid sound.
    /// </summary>
    public void Battle()
    {
        if (GetShip(m_shownSlot) == null)
        {
            Audio.UIAudio.Instance.PlayButtonInvalid();
            return;
        }
        BattleManager.Instance.GoToBattle(m_shownSlot);
    }

    public void DestroyShips()
    {
        foreach (Ship ship in m_ships)
        {
            if (ship != null)
            {
                Destroy(ship.gameObject);
            }
        }
        foreach (Ship ship in m_supports)
        {
            if (ship != null)
            {
                Destroy(ship.gameObject);
            }
        }
        m_ships.Clear();
        m_supports.Clear();
    }

    public void ShowBuyUI()
    {
        m_buildUI.SetActive(false);
        m_buyUI.SetActive(true);
    }

    public void UpdateShips(bool forPurchase, List<Blueprint> blueprints)
    {
        m_buyList = blueprints;
    }

    /// <summary>
    /// Shows the named blueprint of the buy list (the first when none is named), then opens the doors.
    /// </summary>
    public void ShopSlotWithShip(string blueprintName)
    {
        Blueprint bp = m_buyList.Find(b => b.name == blueprintName) ?? m_buyList[0];
        m_buyText.text = bp.bpName + " - " + bp.cost;
        Doors.Instance.Open();
    }

    public Ship GetShip(int slot)
    {
        return slot < m_ships.Count ? m_ships[slot] : null;
    }

    public Ship GetSupport(int slot)
    {
        return slot < m_supports.Count ? m_supports[slot] : null;
    }
}
