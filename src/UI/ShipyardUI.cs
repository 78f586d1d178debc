using System.Collections;
using System.Collections.Generic;
using Data;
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

    private readonly List<Ship> m_ships = new List<Ship>();
    private readonly List<Ship> m_supports = new List<Ship>();
    private List<Blueprint> m_buyList = new List<Blueprint>();
    private int m_shownSlot;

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
    }

    private Ship CreateShip(string data)
    {
        Ship ship = Instantiate(m_shipPrefab);
        ship.transform.SetParent(transform);
        ship.LoadData(data);
        return ship;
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

    public void ShopSlotWithShip(string blueprintName)
    {
        m_shownSlot = Mathf.Max(0, m_buyList.FindIndex(bp => bp.name == blueprintName));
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
