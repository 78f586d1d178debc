// LoadShipyard: the persistent singletons; ServerManager logs in from its Awake.
using Data;
using OmniataSDK;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// The persistent singletons are built in this order. Each Make takes a name, a parent, and
    /// then field-name and value pairs. The two databases receive the data-file lists as m_values.
    /// </summary>
    private static void LoadShipyard()
    {
        PersistentUI();
        Make<Utils.Localizer>("Localizer", null);
        Make<Settings>("Settings", null);
        Make<BlueprintDatabase>("BlueprintDatabase", null, "m_values", Blueprints());
        Make<ModuleDatabase>("ModuleDatabase", null, "m_values", Modules());
        Make<Achievements>("Achievements", null);
        Make<FirstTimeFlow>("FirstTimeFlow", null);
        Make<Audio.UIAudio>("UIAudio", null);
        Make<AchievementPopupper>("AchievementPopupper", null);
        Make<Shipyard>("Shipyard", null);
        Make<BattleManager>("BattleManager", null, "m_shipPrefab", Prefab<Ship>("Ship"));
        Make<Biller>("Biller", null);
        // The server is set to local before ServerManager's Awake logs in.
        Make<ServerManager>("ServerManager", null, "m_useLocalServer", true);
        Make<AnalyticsManager>("AnalyticsManager", null, "m_omniataPrefab", Prefab<Omniata>("Omniata"));
    }
}
