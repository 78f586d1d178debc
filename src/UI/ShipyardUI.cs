using System.Collections;
using System.Collections.Generic;
using Data;
using ShipBuilding.Modules;
using UI;
using UI.Popup;
using UnityEngine;

/// <summary>
/// The shipyard screen: the ships of the player's slots, built from Shipyard, their building,
/// repair and sale, the slots' purchase and the buy UI.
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
    [SerializeField]
    private UnityEngine.UI.Text m_gridText;
    [SerializeField]
    private UnityEngine.UI.Text m_slotText;
    [SerializeField]
    private UnityEngine.UI.Text m_messageText;
    [SerializeField]
    private GameObject m_buySlotButton;
    [SerializeField]
    private NotEnoughSoftPopup m_notEnoughSoftPopupPrefab;
    [SerializeField]
    private NotEnoughHardPopup m_notEnoughHardPopupPrefab;

    private readonly List<Ship> m_ships = new List<Ship>();
    private readonly List<Ship> m_supports = new List<Ship>();
    private List<Blueprint> m_buyList = new List<Blueprint>();
    private int m_shownSlot;
    private Blueprint m_buyBlueprint;

    /// <summary>
    /// Shows the slot the last scene change asked for; a re-login rebuilds the slots.
    /// </summary>
    private void Awake()
    {
        m_shownSlot = Mathf.Max(0, Doors.Instance.slotToOpen);
        EventManager.Attach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
        EventManager.Attach<ServerManager.ShipyardSlotPurchaseEvent>(OnSlotPurchased);
    }

    private void OnDestroy()
    {
        EventManager.Detach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
        EventManager.Detach<ServerManager.ShipyardSlotPurchaseEvent>(OnSlotPurchased);
    }

    /// <summary>
    /// Shipyard has opened the slot; the shown slot is shown again.
    /// </summary>
    private void OnSlotPurchased(ServerManager.ShipyardSlotPurchaseEvent e)
    {
        ShowSlot(m_shownSlot);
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
        m_buySlotButton.SetActive(locked);
        m_slotText.text = SlotText(slot, ship);
        m_messageText.text = string.Empty;
        ShowGrid(ship);
        UpdatePower(ship);
    }

    /// <summary>
    /// A ship's durability and repair time; a locked slot's price.
    /// </summary>
    private static string SlotText(int slot, Ship ship)
    {
        Shipyard shipyard = Shipyard.Instance;
        if (ship != null)
        {
            Blueprint bp = BlueprintDatabase.Instance.GetBlueprint(ship.blueprintId);
            float repair = shipyard.GetRepairTime(slot);
            return "Durability " + shipyard.GetDurability(slot) + "/" + bp.durability
                + (repair > 0f ? ", in repair " + Mathf.CeilToInt(repair) + " s (instant repair " + bp.repairCost + " hard)" : string.Empty);
        }
        if (slot < shipyard.slotsOpen)
        {
            return string.Empty;
        }
        int price = SlotPrice();
        return price < 0 ? "No more slots" : "Slot price " + price + " soft";
    }

    /// <summary>
    /// The next slot's soft price, as the server charges it; -1 past the last price.
    /// </summary>
    private static int SlotPrice()
    {
        List<int> prices = Settings.Instance.slotPrices;
        int index = Shipyard.Instance.slotsOpen - Settings.Instance.freeSlots;
        return index >= 0 && index < prices.Count ? prices[index] : -1;
    }

    /// <summary>
    /// The blueprint's grid, a row for each y: a module's name, a free cell's type, "-" off the
    /// ship.
    /// </summary>
    private void ShowGrid(Ship ship)
    {
        m_gridText.text = string.Empty;
        if (ship == null)
        {
            return;
        }
        Blueprint bp = BlueprintDatabase.Instance.GetBlueprint(ship.blueprintId);
        for (int y = 0; y < bp.height; y++)
        {
            var row = new List<string>();
            for (int x = 0; x < bp.width; x++)
            {
                Module m = ModuleAt(ship, x, y);
                ModuleTypes type = bp.grid[x + y * bp.width];
                row.Add(m != null ? m.name : type == ModuleTypes.Empty ? "-" : "(" + type + ")");
            }
            m_gridText.text += "y" + y + ": " + string.Join(" | ", row) + "\n";
        }
    }

    private static Module ModuleAt(Ship ship, int x, int y)
    {
        return ship.modules.Find(m => m.cell.x == x && m.cell.y == y);
    }

    /// <summary>
    /// Places the module picked in ModulePicker on a free cell of the shown ship that its
    /// category fits.
    /// </summary>
    public void PlaceModule(int x, int y)
    {
        Ship ship = GetShip(m_shownSlot);
        Module picked = ModulePicker.Instance.picked;
        if (ship == null || picked == null)
        {
            Invalid(ship == null ? "No ship in this slot" : "Pick a module first");
            return;
        }
        Blueprint bp = BlueprintDatabase.Instance.GetBlueprint(ship.blueprintId);
        if (!bp.IsValid(x, y) || ModuleAt(ship, x, y) != null)
        {
            Invalid("Cell " + x + "," + y + " is not free");
            return;
        }
        ModuleTypes cell = bp.grid[x + y * bp.width];
        if ((cell & ModuleDatabase.GetCellType(picked.category)) == 0)
        {
            Invalid(picked.moduleName + " (" + picked.category + ") does not fit an " + cell + " cell");
            return;
        }
        ship.AddModule(picked, x, y);
        Edited(ship);
    }

    public void RemoveModule(int x, int y)
    {
        Ship ship = GetShip(m_shownSlot);
        Module module = ship != null ? ModuleAt(ship, x, y) : null;
        if (module == null)
        {
            Invalid("No module at " + x + "," + y);
            return;
        }
        ship.RemoveModule(module);
        Edited(ship);
    }

    private void Edited(Ship ship)
    {
        ShowGrid(ship);
        UpdatePower(ship);
        m_messageText.text = "Not saved";
    }

    /// <summary>
    /// Uploads the shown ship as built; a ship with guns is battle ready. The ships reload when
    /// the server has it.
    /// </summary>
    public void SaveShip()
    {
        Ship ship = GetShip(m_shownSlot);
        if (ship == null)
        {
            Invalid("No ship in this slot");
            return;
        }
        m_messageText.text = "Saving...";
        ServerManager.Instance.UploadShip(ship.GetData(), m_shownSlot, ship.HasGuns());
        AnalyticsManager.Instance.TrackShipModify(new Dictionary<string, string> { { "Ship", ship.blueprintId }, { "Modules", ship.modules.Count.ToString() } });
    }

    private void Invalid(string message)
    {
        m_messageText.text = message;
        Audio.UIAudio.Instance.PlayButtonInvalid();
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
    /// Sends the shown slot's ship to battle; an empty or locked slot only plays the invalid sound,
    /// and a ship in repair is offered the instant repair instead.
    /// </summary>
    public void Battle()
    {
        if (GetShip(m_shownSlot) == null)
        {
            Audio.UIAudio.Instance.PlayButtonInvalid();
            return;
        }
        if (Shipyard.Instance.GetRepairTime(m_shownSlot) > 0f)
        {
            PopupManager.Instance.ShowYesNoPopup("Ship in repair", "Repair it now for " + RepairCost() + " hard?", "Repair", "Wait", Repair, null);
            return;
        }
        BattleManager.Instance.GoToBattle(m_shownSlot);
    }

    /// <summary>
    /// A practice battle of the shown slot's ship: no reward, no wear.
    /// </summary>
    public void Practice()
    {
        if (GetShip(m_shownSlot) == null)
        {
            Audio.UIAudio.Instance.PlayButtonInvalid();
            return;
        }
        BattleManager.Instance.GoToBattle(m_shownSlot, true);
    }

    private int RepairCost()
    {
        return BlueprintDatabase.Instance.GetBlueprint(GetShip(m_shownSlot).blueprintId).repairCost;
    }

    /// <summary>
    /// Repairs the shown slot's ship at once for its blueprint's repair cost in hard currency.
    /// </summary>
    public void Repair()
    {
        if (PlayerData.hardCurrency < RepairCost())
        {
            PopupManager.Instance.ShowCustomPopup(Instantiate(m_notEnoughHardPopupPrefab));
            return;
        }
        ServerManager.Instance.InstantRepair(m_shownSlot, RepairCost());
    }

    /// <summary>
    /// Sells the shown slot's ship; the ships reload when the server has sold it.
    /// </summary>
    public void SellShip()
    {
        if (GetShip(m_shownSlot) == null)
        {
            Invalid("No ship in this slot");
            return;
        }
        ServerManager.Instance.SellShip(m_shownSlot, OnSellFailed);
    }

    private void OnSellFailed(string result)
    {
        m_messageText.text = "The ship was not sold";
    }

    /// <summary>
    /// Buys the next slot for its soft price.
    /// </summary>
    public void BuySlot()
    {
        int price = SlotPrice();
        if (price < 0 || PlayerData.softCurrency < price)
        {
            Invalid(price < 0 ? "No more slots" : "Not enough soft: the slot costs " + price);
            return;
        }
        ServerManager.Instance.BuySlot();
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
        m_buyBlueprint = bp;
        m_buyText.text = bp.bpName + " - " + ShipPrice(bp);
        Doors.Instance.Open();
    }

    /// <summary>
    /// The soft price the server charges: the cost less discountsPerLevel[level - requiredLevel]
    /// (the last entry past the list).
    /// </summary>
    public static int ShipPrice(Blueprint bp)
    {
        List<float> discounts = Settings.Instance.discountsPerLevel;
        int over = PlayerData.playerLevel - bp.requiredLevel;
        float off = over >= 0 && discounts.Count > 0 ? discounts[Mathf.Min(over, discounts.Count - 1)] : 0f;
        return Mathf.RoundToInt(bp.cost * (1f - off));
    }

    /// <summary>
    /// Buys the shown blueprint, with no modules, into the shown slot; short of soft currency
    /// the popup offers it for hard currency.
    /// </summary>
    public void BuyShip()
    {
        if (PlayerData.softCurrency < ShipPrice(m_buyBlueprint))
        {
            NotEnoughSoftPopup popup = Instantiate(m_notEnoughSoftPopupPrefab);
            popup.SetAmounts(ShipPrice(m_buyBlueprint), m_buyBlueprint.hardCost);
            popup.callback = BuyShipWithHard;
            PopupManager.Instance.ShowCustomPopup(popup);
            return;
        }
        Purchase(false);
    }

    private void BuyShipWithHard()
    {
        if (PlayerData.hardCurrency < m_buyBlueprint.hardCost)
        {
            PopupManager.Instance.ShowCustomPopup(Instantiate(m_notEnoughHardPopupPrefab));
            return;
        }
        Purchase(true);
    }

    private void Purchase(bool usingHard)
    {
        ServerManager.Instance.PurchaseShip("{\"blueprint\":\"" + m_buyBlueprint.name + "\",\"modules\":[]}", m_shownSlot, usingHard);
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
