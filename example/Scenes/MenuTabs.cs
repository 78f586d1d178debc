// PlayerMenu's tabs other than the shipyard and the profile: the tech tree (with the module info
// popup), the leaderboard, social, options (with the credits popup), the fleet battle tab and the
// fleet battle panel; the menu bar's wiring and the ship info panel with its texts in its content.
using System.Linq;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Each bar button calls its PlayerMenu method.
    /// </summary>
    private static void WireMenuBar(UI.PlayerMenu menu)
    {
        System.Action<string, System.Action> wire = (field, call) => ((Button)Host.Get(menu, field)).onClick.AddListener(call);
        wire("m_techTreeButton", menu.GoToTechTree);
        wire("m_profileButton", menu.GoToProfile);
        wire("m_shipyardButton", menu.GoToShipyard);
        wire("m_socialButton", menu.GoToSocial);
        wire("m_leaderboardButton", menu.GoToLeaderboards);
        wire("m_optionsButton", menu.GoToOptions);
        wire("m_ffaButton", menu.GoToFFA);
    }

    /// <summary>
    /// The ship info panel; its texts are in its content, which hides before the first battle.
    /// </summary>
    private static ShipInfoPanel InfoPanel(Transform parent)
    {
        var content = new GameObject("m_content");
        ShipInfoPanel info = Make<ShipInfoPanel>("ShipInfoPanel", parent, "m_content", content,
            "m_shipNameText", Child<Text>(content.transform, "m_shipNameText"), "m_shipClassText", Child<Text>(content.transform, "m_shipClassText"),
            "m_shipDescription", Child<Text>(content.transform, "m_shipDescription"), "m_text", Child<Text>(content.transform, "m_text"));
        content.transform.SetParent(info.transform);
        return info;
    }

    private static GameObject TechTreeTab()
    {
        Make<HelpModuleDrag>("HelpModuleDrag", null);
        var info = Prefab<ModuleInfoPopup>("ModuleInfoPopup");
        foreach (string dots in new[] { "m_durabilityDots", "m_damageDots", "m_powerDots", "m_powerGenDots" })
        {
            Host.Set(info, dots, Enumerable.Range(0, 5).Select(i => Child<Image>(info, dots + i)).ToList());
        }
        return Make<TechTree>("TechTree", null, "m_categoryPrefab", Prefab<Text>("TechCategory"), "m_itemPrefab", Prefab<TechTreeItem>("TechItem"),
            "m_moduleInfoPopupPrefab", info).gameObject;
    }

    private static GameObject LeaderboardTab()
    {
        return Make<Leaderboard>("Leaderboards", null).gameObject;
    }

    private static GameObject SocialTab()
    {
        Button login = Make<Button>("FacebookLogin", null);
        Button invite = Make<Button>("InviteFriends", null);
        Social social = Make<Social>("Social", null, "m_inviteButton", invite);
        login.transform.SetParent(social.transform);
        invite.transform.SetParent(social.transform);
        login.onClick.AddListener(social.Login);
        invite.onClick.AddListener(social.Invite);
        return social.gameObject;
    }

    private static GameObject OptionsTab()
    {
        Options options = Make<Options>("Options", null, "m_creditsPrefab", Prefab<Credits>("Credits"));
        Child<Button>(options, "CreditsButton").onClick.AddListener(options.ShowCredits);
        Child<Button>(options, "ExpertViewButton").onClick.AddListener(options.ToggleExpertView);
        return options.gameObject;
    }

    private static GameObject FFATab()
    {
        Button offer = Prefab<Button>("BuyFleetShip");
        offer.gameObject.AddComponent<Text>();
        var fleetUI = new GameObject("FleetUI");
        Button battle = Child<Button>(fleetUI.transform, "EnterFleetBattle");
        FFAPanel panel = Make<FFAPanel>("FFA", null, "m_fleetUI", fleetUI, "m_buyButtonPrefab", offer, "m_battleButton", battle);
        fleetUI.transform.SetParent(panel.transform);
        battle.onClick.AddListener(panel.EnterBattle);
        return panel.gameObject;
    }

    private static GameObject FFABattleTab()
    {
        FFABattlePanel panel = Make<FFABattlePanel>("FFABattle", null);
        Child<Button>(panel, "FleetBattleBack").onClick.AddListener(panel.Back);
        return panel.gameObject;
    }
}
