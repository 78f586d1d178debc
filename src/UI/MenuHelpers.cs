using System.Collections.Generic;
using System.Linq;
using Data;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The module list of the shipyard: the database's modules the player can place.
/// </summary>
public class ModulePicker : NonPersistentSingleton<ModulePicker>
{
    [SerializeField]
    private Text m_list;
    [SerializeField]
    private Text m_pickedText;

    private readonly List<Module> m_modules = new List<Module>();
    private Module m_picked;

    /// <summary>
    /// The module that ShipyardUI.PlaceModule places; null until one of the list is picked.
    /// </summary>
    public Module picked
    {
        get { return m_picked; }
    }

    /// <summary>
    /// Picks a module of the list by its name.
    /// </summary>
    public void Pick(string moduleName)
    {
        m_picked = m_modules.Find(m => m.name == moduleName);
        m_pickedText.text = m_picked != null ? "Picked " + m_picked.moduleName + " (" + m_picked.category + ")" : "No module " + moduleName + " in the list";
    }

    public void Setup()
    {
        m_modules.Clear();
        m_list.text = string.Empty;
        foreach (Module m in ModuleDatabase.Instance.values)
        {
            if (PlayerData.techUnlocks.Contains(m.name))
            {
                m_modules.Add(m);
                m_list.text += m.moduleName + "\n";
            }
        }
    }
}

/// <summary>
/// The tutorial's highlight over a button.
/// </summary>
public class FTFHighlighter : NonPersistentSingleton<FTFHighlighter>
{
    [SerializeField]
    private GameObject m_highlight;

    public void StopHighlight()
    {
        m_highlight.SetActive(false);
    }
}

/// <summary>
/// The help animation that shows how to drag a module onto the grid.
/// </summary>
public class HelpModuleDrag : NonPersistentSingleton<HelpModuleDrag>
{
    [SerializeField]
    private GameObject m_hand;

    public void EndScalingSequence()
    {
        m_hand.SetActive(false);
    }
}

/// <summary>
/// The list of ship categories shown before the buy UI.
/// </summary>
public class ShipPurchaseCategorySelector : NonPersistentSingleton<ShipPurchaseCategorySelector>
{
    [SerializeField]
    private UI.ShipCategory m_categoryPrefab;

    /// <summary>
    /// One entry for each category of the database's blueprints; a category opens at its lowest
    /// level and flags the ship that opens at the player's level.
    /// </summary>
    private void Start()
    {
        foreach (IGrouping<Blueprint.ShipCategory, Blueprint> group in BlueprintDatabase.Instance.values.Where(b => b.category != Blueprint.ShipCategory.Hidden).GroupBy(b => b.category))
        {
            List<Blueprint> list = group.ToList();
            bool open = list.Min(b => b.requiredLevel) <= PlayerData.playerLevel;
            Blueprint fresh = list.Find(b => b.requiredLevel == PlayerData.playerLevel);
            UI.ShipCategory category = Instantiate(m_categoryPrefab, transform);
            category.name = group.Key.ToString();
            category.Init(group.Key, list, open, open, fresh != null, fresh != null ? fresh.name : null);
        }
    }

    public void HideInstant()
    {
        gameObject.SetActive(false);
    }
}
