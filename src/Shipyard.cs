/*
 * Keeps the client's copy of the shipyard in step with server events that arrive through
 * EventManager. The ships event rebuilds the slot list, and a slot purchase appends to it.
 * Purchase, sale and repair answers are applied to PlayerData and passed on as ShipBuiltEvent or
 * ShipSoldEvent for other listeners. Subscriptions are made in Awake and undone in OnDestroy, and
 * both steps are skipped when m_isDestroyed is set. Repair timers and durabilities are replaced
 * wholesale by SetTimerAndDurabilities and then counted down locally each frame. The same slot
 * index is used in m_slots, m_timers and m_durabilities.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's ship slots as the server sent them, with their repair timers and durabilities.
/// </summary>
public class Shipyard : BehaviourSingleton<Shipyard>
{
    /// <summary>
    /// Deserialized from the server's JSON; support starts as the empty string, so a JSON without a
    /// support key leaves it empty rather than null.
    /// </summary>
    public class SlotData
    {
        public string main;
        public string support = string.Empty;
        public string playerName;
    }

    public class ShipBuiltEvent : EventManager.IEvent { }

    public class ShipSoldEvent : EventManager.IEvent { }

    /// <summary>
    /// The index is the slot number, and a null entry is an open slot with no ship; Count is the
    /// number of open slots.
    /// </summary>
    private readonly List<SlotData> m_slots = new List<SlotData>();
    /// <summary>
    /// SetTimerAndDurabilities assigns the caller's dictionaries themselves, so Update later writes
    /// into the same timer dictionary the caller passed.
    /// </summary>
    private Dictionary<int, float> m_timers = new Dictionary<int, float>();
    private Dictionary<int, int> m_durabilities = new Dictionary<int, int>();

    protected override void Awake()
    {
        base.Awake();
        // Subscribes only when the base class has not marked this instance destroyed, so a second
        // instance does not handle every event again.
        if (!m_isDestroyed)
        {
            EventManager.Attach<ServerManager.ShipsLoadedEvent>(OnShipsLoaded);
            EventManager.Attach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
            EventManager.Attach<ServerManager.ShipPurchaseEvent>(OnShipPurchased);
            EventManager.Attach<ServerManager.ShipSellEvent>(OnShipSold);
            EventManager.Attach<ServerManager.ShipyardSlotPurchaseEvent>(OnSlotPurchased);
            EventManager.Attach<ServerManager.ShipRepairedEvent>(OnShipRepaired);
        }
    }

    private void OnDestroy()
    {
        // Mirrors the Awake guard, so only an instance that attached also detaches.
        if (!m_isDestroyed)
        {
            EventManager.Detach<ServerManager.ShipsLoadedEvent>(OnShipsLoaded);
            EventManager.Detach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
            EventManager.Detach<ServerManager.ShipPurchaseEvent>(OnShipPurchased);
            EventManager.Detach<ServerManager.ShipSellEvent>(OnShipSold);
            EventManager.Detach<ServerManager.ShipyardSlotPurchaseEvent>(OnSlotPurchased);
            EventManager.Detach<ServerManager.ShipRepairedEvent>(OnShipRepaired);
        }
    }

    /// <summary>
    /// Each entry is a SlotData JSON, or empty for a slot without a ship.
    /// </summary>
    private void OnShipsLoaded(ServerManager.ShipsLoadedEvent e)
    {
        // Rebuilt from scratch, so the order of e.ships decides the slot numbers.
        m_slots.Clear();
        foreach (string slot in e.ships)
        {
            m_slots.Add(string.IsNullOrEmpty(slot) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<SlotData>(slot));
        }
    }

    private void OnTimersLoaded(ServerManager.TimersLoadedEvent e)
    {
        // Timers that arrive while in LoadShipyard or IntroScene move on to PlayerMenu; in any
        // other scene, such as after a repair refetch, nothing happens here. The timer values
        // reach this class only through SetTimerAndDurabilities.
        if (Application.loadedLevelName == "LoadShipyard" || Application.loadedLevelName == "IntroScene")
        {
            BehaviourSingleton<UI.Doors>.Instance.CloseAndChangeScene("PlayerMenu");
        }
    }

    private void OnShipPurchased(ServerManager.ShipPurchaseEvent e)
    {
        // ApplyPurchase runs before the success check, whatever the outcome; ShipBuiltEvent is
        // sent only on success.
        PlayerData.ApplyPurchase(e, "Ship");
        if (e.success)
        {
            EventManager.Send(new ShipBuiltEvent());
        }
    }

    private void OnShipSold(ServerManager.ShipSellEvent e)
    {
        PlayerData.ApplyPurchase(e, "SellShip");
        // ShipSoldEvent is sent whatever e.success says.
        EventManager.Send(new ShipSoldEvent());
    }

    /// <summary>
    /// The bought slot opens at once, empty.
    /// </summary>
    private void OnSlotPurchased(ServerManager.ShipyardSlotPurchaseEvent e)
    {
        PlayerData.ApplyPurchase(e, "Slot");
        if (e.success)
        {
            m_slots.Add(null);
        }
    }

    /// <summary>
    /// The repaired ship's timer and durability come with the next timers.
    /// </summary>
    private void OnShipRepaired(ServerManager.ShipRepairedEvent e)
    {
        PlayerData.ApplyPurchase(e, "Repair");
        ServerManager.Instance.FetchTimers();
    }

    public SlotData GetSlotData(int slot)
    {
        // An index past the last open slot gives null, the same as an empty slot; a negative index
        // is not guarded and makes List throw.
        return slot < m_slots.Count ? m_slots[slot] : null;
    }

    public string GetSupportShipData(int slot)
    {
        SlotData data = GetSlotData(slot);
        // A slot without a ship gives the empty string.
        return data != null ? data.support : string.Empty;
    }

    public void SetTimerAndDurabilities(Dictionary<int, float> timers, Dictionary<int, int> durabilities)
    {
        m_timers = timers;
        m_durabilities = durabilities;
    }

    /// <summary>
    /// The repair timers count down between the server's timers.
    /// </summary>
    private void Update()
    {
        // Loops over a copy of the keys, because writing to the dictionary while enumerating its
        // live Keys collection can invalidate the enumerator.
        foreach (int slot in new List<int>(m_timers.Keys))
        {
            // Clamped at 0: with 0.01 s left and a 0.016 s frame, the timer becomes 0, not -0.006.
            m_timers[slot] = Mathf.Max(0f, m_timers[slot] - Time.deltaTime);
        }
    }

    /// <summary>
    /// Seconds left in repair; 0 when the ship is not in repair.
    /// </summary>
    public float GetRepairTime(int slot)
    {
        float time;
        return m_timers.TryGetValue(slot, out time) ? time : 0f;
    }

    public int GetDurability(int slot)
    {
        int durability;
        // A slot missing from the last timers reads as durability 0, as an empty slot does.
        return m_durabilities.TryGetValue(slot, out durability) ? durability : 0;
    }

    public int slotsOpen
    {
        // Counts empty open slots as well as slots with ships.
        get { return m_slots.Count; }
    }
}
