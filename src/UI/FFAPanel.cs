/*
 * OnEnable rebuilds the buy buttons from Shipyard's slots, priced through BlueprintDatabase and
 * Settings, and attaches the purchase handler, which OnDisable detaches. Update redraws the level
 * gate, the fleet line and the battle button every frame from PlayerData. Buy only sends the ship
 * JSON to ServerManager and remembers it in m_buying. The matching FFAShipPurchaseEvent then
 * applies the charge and appends the ship to PlayerData.FFAShips. A second Buy before the answer
 * arrives overwrites m_buying.
 */
using System.Collections.Generic;
using Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The fleet battle tab: below the level requirement it says so; from it, the player buys
    /// copies of the shipyard's ships into the fleet and enters the fleet battle once the cooldown
    /// is over.
    /// </summary>
    public class FFAPanel : MonoBehaviour
    {
        [SerializeField]
        private Text m_text;
        [SerializeField]
        private GameObject m_fleetUI;
        [SerializeField]
        private Button m_buyButtonPrefab;
        [SerializeField]
        private Button m_battleButton;

        /// <summary>
        /// Buttons made by the last OnEnable, destroyed at the next one so offers never pile up.
        /// </summary>
        private readonly List<GameObject> m_offers = new List<GameObject>();
        /// <summary>
        /// Ship JSON awaiting the server's answer; null means no buy is pending, and
        /// OnFFAShipPurchased then ignores the event.
        /// </summary>
        private string m_buying;

        /// <summary>
        /// One buy button for each shipyard slot with a ship, with its fleet price.
        /// </summary>
        private void OnEnable()
        {
            EventManager.Attach<ServerManager.FFAShipPurchaseEvent>(OnFFAShipPurchased);
            foreach (GameObject offer in m_offers)
            {
                Destroy(offer);
            }
            m_offers.Clear();
            // The loop index is the shipyard slot and is used only in the button name; empty slots
            // get no button.
            for (int i = 0; i < Shipyard.Instance.slotsOpen; i++)
            {
                Shipyard.SlotData data = Shipyard.Instance.GetSlotData(i);
                if (data == null)
                {
                    continue;
                }
                string ship = data.main;
                Blueprint bp = BlueprintDatabase.Instance.GetBlueprint(BlueprintOf(ship));
                Button offer = Instantiate(m_buyButtonPrefab, m_fleetUI.transform);
                offer.name = "BuyFleetShip" + i;
                // Price is cost times ffaPriceMultiplier, rounded, plus ffaPriceExtra: cost 300,
                // multiplier 1.5 and extra 20 give 450 + 20 = 470.
                offer.GetComponent<Text>().text = bp.bpName + " - " + ((int)Mathf.Round(bp.cost * Settings.Instance.ffaPriceMultiplier) + bp.ffaPriceExtra);
                // ship is declared inside the loop, so each listener captures its own JSON.
                offer.onClick.AddListener(() => Buy(ship));
                m_offers.Add(offer.gameObject);
            }
        }

        private void OnDisable()
        {
            EventManager.Detach<ServerManager.FFAShipPurchaseEvent>(OnFFAShipPurchased);
        }

        private void Update()
        {
            bool open = PlayerData.playerLevel >= Settings.Instance.ffaLevelRequirement;
            m_fleetUI.SetActive(open);
            // Entering needs the level, at least one fleet ship and a cooldown at or below 0.
            m_battleButton.interactable = open && PlayerData.FFAShips.Count > 0 && PlayerData.FFATimer <= 0f;
            if (!open)
            {
                m_text.text = "Fleet battles open at level " + Settings.Instance.ffaLevelRequirement;
                return;
            }
            // Fleet entries are ship JSON strings; only their blueprint names are shown.
            List<string> fleet = PlayerData.FFAShips.ConvertAll(BlueprintOf);
            m_text.text = "Fleet: " + (fleet.Count > 0 ? string.Join(", ", fleet.ToArray()) : "no ships") + "\n" + FFABattlePanel.Cooldown();
        }

        /// <summary>
        /// The ship joins the fleet at its end.
        /// </summary>
        public void Buy(string ship)
        {
            m_buying = ship;
            // PlayerData.FFAShips is left unchanged until the server answers.
            ServerManager.Instance.PurchaseFFAShip(ship, PlayerData.FFAShips.Count);
        }

        public void EnterBattle()
        {
            PlayerMenu.Instance.GoToFFABattle();
            ServerManager.Instance.EnterFFABattle();
        }

        private void OnFFAShipPurchased(ServerManager.FFAShipPurchaseEvent e)
        {
            // A failed answer, or one that arrives with no buy pending, changes nothing here.
            if (!e.success || m_buying == null)
            {
                return;
            }
            PlayerData.ApplyPurchase(e, "FFAShip", BlueprintOf(m_buying));
            PlayerData.FFAShips.Add(m_buying);
            m_buying = null;
        }

        private static string BlueprintOf(string ship)
        {
            // Throws on text that is not a JSON object; a missing blueprint key gives null.
            return (string)JObject.Parse(ship)["blueprint"];
        }
    }
}
