using System.Collections.Generic;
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

    private readonly List<Module> m_modules = new List<Module>();

    public void Setup()
    {
        m_modules.Clear();
        m_list.text = string.Empty;
        foreach (Module m in ModuleDatabase.Instance.values)
        {
            if (m.requiredPlayerLevel <= PlayerData.playerLevel || PlayerData.techUnlocks.Contains(m.name))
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
    public void HideInstant()
    {
        gameObject.SetActive(false);
    }
}
