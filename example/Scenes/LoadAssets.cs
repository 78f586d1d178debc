// LoadAssets, the first scene: the asset bundle download, with the persistent UI that shows its error
// and the popups the game opens by itself (daily quest, league up, blueprint unlock, hard currency gain).
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void LoadAssets()
    {
        PersistentUI();
        Make<BundleLoadTest>("BundleLoadTest", null, "m_url", serverUrl + "/dev/Android/shipassets");
    }

    /// <summary>
    /// The doors and the popups, kept across scenes; a scene loaded again gets duplicates that
    /// destroy themselves. A warning (the server's errors, with their retry) is not closable.
    /// </summary>
    private static void PersistentUI()
    {
        Make<Doors>("Doors", null, "m_closeTime", 0.3f);
        GenericPopup ok = Prefab<GenericPopup>("OkPopup");
        GenericPopup warning = Prefab<GenericPopup>("WarningPopup", "m_closable", false);
        YesNoPopup yesNo = Prefab<YesNoPopup>("YesNoPopup");
        YesNoPopup rate = Prefab<YesNoPopup>("RatePopup");
        ShopPopup shop = Prefab<ShopPopup>("ShopPopup");
        var loading = new GameObject("LoadPopup");
        loading.SetActive(false);
        loading.AddComponent<Text>().text = "Loading...";
        ExperienceCounter counter = Prefab<ExperienceCounter>("ExperienceCounter", "m_levelUpPopupPrefab", ok);
        DailyCompletePopup daily = Prefab<DailyCompletePopup>("DailyCompletePopup", "m_experienceCounter", counter);
        counter.transform.SetParent(daily.transform);
        PopupManager manager = Make<PopupManager>("PopupManager", null, "m_okPopupPrefab", ok, "m_warningPopupPrefab", warning,
            "m_yesNoPopupPrefab", yesNo, "m_ratePopupPrefab", rate, "m_shopPrefab", shop, "m_loadPopup", loading,
            "m_dailyCompletePrefab", daily, "m_leagueUpPrefab", Prefab<LeagueUp>("LeagueUp"),
            "m_blueprintUnlockPrefab", Prefab<BlueprintUnlockPopup>("BlueprintUnlockPopup"),
            "m_hardCurrencyGainPrefab", Prefab<HardCurrencyGainPopup>("HardCurrencyGainPopup"));
        loading.transform.SetParent(manager.transform);
    }
}
