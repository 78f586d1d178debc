using System;
using System.Collections.Generic;
using Data;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    /// <summary>
    /// The tech tree tab: the database's modules by category, each unlocked or with its level and
    /// price; an unlock goes to the server, and the answer brings the new balance.
    /// </summary>
    public class TechTree : MonoBehaviour
    {
        [SerializeField]
        private Text m_categoryPrefab;
        [SerializeField]
        private TechTreeItem m_itemPrefab;
        [SerializeField]
        private ModuleInfoPopup m_moduleInfoPopupPrefab;
        [SerializeField]
        private Text m_statusText;

        private readonly List<GameObject> m_entries = new List<GameObject>();
        private Module m_unlocking;

        private void OnEnable()
        {
            EventManager.Attach<ServerManager.TechPurchaseEvent>(OnTechPurchased);
            m_statusText.text = string.Empty;
            Build();
        }

        private void OnDisable()
        {
            EventManager.Detach<ServerManager.TechPurchaseEvent>(OnTechPurchased);
        }

        /// <summary>
        /// One header for each category that has modules, then its modules; Weapon is the weapon
        /// categories together, so it is left out.
        /// </summary>
        private void Build()
        {
            foreach (GameObject entry in m_entries)
            {
                Destroy(entry);
            }
            m_entries.Clear();
            foreach (ModuleCategories category in Enum.GetValues(typeof(ModuleCategories)))
            {
                List<Module> modules = ModuleDatabase.Instance.GetModulesOfCategory(category);
                if (category == ModuleCategories.Weapon || modules.Count == 0)
                {
                    continue;
                }
                Text header = Instantiate(m_categoryPrefab, transform);
                header.name = category.ToString();
                header.text = ModuleDatabase.Instance.GetLocalizedCategoryName(category);
                m_entries.Add(header.gameObject);
                foreach (Module m in modules)
                {
                    TechTreeItem item = Instantiate(m_itemPrefab, transform);
                    item.Init(this, m);
                    m_entries.Add(item.gameObject);
                }
            }
        }

        /// <summary>
        /// A module above the player's level or price is refused here, with the reason.
        /// </summary>
        public void Unlock(Module m)
        {
            string name = Localizer.Instance.Convert(m.moduleName);
            if (m.requiredPlayerLevel > PlayerData.playerLevel)
            {
                m_statusText.text = name + " needs level " + m.requiredPlayerLevel;
            }
            else if (m.cost > PlayerData.softCurrency)
            {
                m_statusText.text = "Not enough credits for " + name + ": " + m.cost;
            }
            else
            {
                m_unlocking = m;
                m_statusText.text = "Unlocking " + name + "...";
                ServerManager.Instance.UnlockTech(m.name);
            }
        }

        /// <summary>
        /// Opens the module's info; a locked module's info offers its price and the unlock.
        /// </summary>
        public void ShowInfo(Module m)
        {
            ModuleInfoPopup popup = Instantiate(m_moduleInfoPopupPrefab);
            popup.module = m;
            if (!PlayerData.techUnlocks.Contains(m.name))
            {
                popup.ShowPriceMenu();
                popup.SetPrice(m.cost);
                popup.ShowButtons();
                popup.techYes.onClick.AddListener(() =>
                {
                    popup.Close();
                    Unlock(m);
                });
            }
            PopupManager.Instance.ShowCustomPopup(popup);
        }

        private void OnTechPurchased(ServerManager.TechPurchaseEvent e)
        {
            if (!e.success || m_unlocking == null)
            {
                return;
            }
            PlayerData.ApplyPurchase(e, "Tech", m_unlocking.name);
            PlayerData.techUnlocks.Add(m_unlocking.name);
            m_statusText.text = Localizer.Instance.Convert(m_unlocking.moduleName) + " unlocked";
            m_unlocking = null;
            Build();
        }
    }
}
