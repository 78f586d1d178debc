// PlayerMenu: the menu bar's tabs and panels, the shipyard (slots, ship categories, power meter,
// info panel, module list and grid, the Save, Sell, Battle, Practice and slot Buy buttons, buy UI with
// its Buy button and the popups short of currency), the player's currency and the profile.
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The scene's objects are created first and then reparented into place. Each button's onClick
    /// listener calls the matching ShipyardUI or category method.
    /// </summary>
    private static void PlayerMenu()
    {
        Make<Camera>("MainCamera", null).transform.position = new Vector3(0f, 0f, -10f);

        // BuildUI starts as a bare object so its children can be made under it and handed to
        // ShipyardUI; it moves under the shipyard afterwards.
        var buildUI = new GameObject("BuildUI");
        Make<ModulePicker>("ModulePicker", buildUI.transform, "m_pickedText", Child<Text>(buildUI.transform, "PickedText"));
        Make<PowerMeter>("PowerMeter", buildUI.transform, "m_tweenDuration", 0.5f, "m_text", Child<Text>(buildUI.transform, "PowerText"))
            .transform.position = new Vector3(3f, 4f, 0f);
        ShipInfoPanel info = InfoPanel(buildUI.transform);
        ShipCategory category = Prefab<ShipCategory>("ShipCategory");
        // The category prefab gets a Button, stored as its m_button, whose click calls the
        // category's OnClick.
        Button categoryButton = category.gameObject.AddComponent<Button>();
        Host.Set(category, "m_button", categoryButton);
        categoryButton.onClick.AddListener(category.OnClick);
        ShipPurchaseCategorySelector categories = Make<ShipPurchaseCategorySelector>("ShipCategories", null, "m_categoryPrefab", category);
        var buyUI = new GameObject("BuyUI");
        Button buySlot = Make<Button>("BuySlotButton", buildUI.transform);
        ShipyardUI shipyard = Make<ShipyardUI>("ShipyardUI", null, "m_shipPrefab", Prefab<Ship>("SlotShip"), "m_buildUI", buildUI,
            "m_buyUI", buyUI, "m_buyText", Child<Text>(buyUI.transform, "BuyText"), "m_infoPanel", info, "m_categories", categories,
            "m_powerParticlePrefab", Prefab<PowerParticle>("PowerParticle", "m_startVelocity", 2f, "m_acceleration", 20f, "m_velocityDampen", 0.95f),
            "m_gridText", Child<Text>(buildUI.transform, "GridText"), "m_slotText", Child<Text>(buildUI.transform, "SlotText"),
            "m_messageText", Child<Text>(buildUI.transform, "ShipyardMessage"), "m_buySlotButton", buySlot.gameObject,
            "m_notEnoughSoftPopupPrefab", Prefab<NotEnoughSoftPopup>("NotEnoughSoftPopup"), "m_notEnoughHardPopupPrefab", Prefab<NotEnoughHardPopup>("NotEnoughHardPopup"));
        // These objects are reparented only after ShipyardUI exists, since it is their parent.
        buildUI.transform.SetParent(shipyard.transform);
        buyUI.transform.SetParent(shipyard.transform);
        categories.transform.SetParent(shipyard.transform);
        buyUI.SetActive(false);
        buySlot.onClick.AddListener(shipyard.BuySlot);
        Make<Button>("SaveButton", buildUI.transform).onClick.AddListener(shipyard.SaveShip);
        Make<Button>("SellButton", buildUI.transform).onClick.AddListener(shipyard.SellShip);
        Make<Button>("BattleButton", buildUI.transform).onClick.AddListener(shipyard.Battle);
        Make<Button>("PracticeButton", buildUI.transform).onClick.AddListener(shipyard.Practice);
        Make<Button>("BuyButton", buyUI.transform).onClick.AddListener(shipyard.BuyShip);
        Make<CurrencyDisplay>("Currency", null, "m_softText", Make<Text>("SoftText", null), "m_hardText", Make<Text>("HardText", null));

        // sprites[0] holds Male0 to Male2 and sprites[1] holds Female0 to Female2; a missing
        // resource loads as null.
        var sprites = new Sprite[2][];
        for (int g = 0; g < 2; g++)
        {
            sprites[g] = new Sprite[3];
            for (int i = 0; i < 3; i++)
            {
                sprites[g][i] = Resources.Load<Sprite>((g == 0 ? "Male" : "Female") + i);
            }
        }
        var genderPanel = new GameObject("GenderPanel");
        // The gender panel starts inactive and is given to Profile as m_panel.
        genderPanel.SetActive(false);
        Profile profile = Make<Profile>("Profile", null, "m_maleSprites", sprites[0], "m_femaleSprites", sprites[1], "m_panel", genderPanel);
        genderPanel.transform.SetParent(profile.transform);
        ProfileStats stats = Make<ProfileStats>("ProfileStats", null);
        ProfileNavigation profileNavigation = Make<ProfileNavigation>("ProfileNavigation", null, "m_profile", profile, "m_stats", stats);
        profile.transform.SetParent(profileNavigation.transform);
        stats.transform.SetParent(profileNavigation.transform);

        var bar = new GameObject("MenuBar");
        ((RectTransform)bar.transform).anchoredPosition = new Vector2(0f, -108.5f);
        // Each tab is a Button child of the menu bar, with an Image added.
        System.Func<string, Button> tab = name =>
        {
            Button button = Child<Button>(bar.transform, name);
            button.gameObject.AddComponent<Image>();
            return button;
        };
        // The tech tree button is fetched once because it is passed twice, as m_teachTreeButton
        // and m_techTreeButton, so both fields hold the same button.
        Button techTree = tab("TechTreeButton");
        Make<UI.PlayerMenu>("PlayerMenu", null, "m_shipyard", shipyard, "m_profile", profileNavigation.gameObject,
            "m_techTree", TechTreeTab(), "m_social", SocialTab(), "m_leaderboards", LeaderboardTab(),
            "m_options", OptionsTab(), "m_ffa", FFATab(), "m_ffaBattle", FFABattleTab(),
            "m_menuBar", bar, "m_mainBarTransform", bar.transform, "m_retentionPopupPrefab", Prefab<RetentionPopup>("RetentionPopup"),
            "m_profileButton", tab("ProfileButton"), "m_shipyardButton", tab("ShipyardButton"), "m_socialButton", tab("SocialButton"),
            "m_leaderboardButton", tab("LeaderboardButton"), "m_teachTreeButton", techTree, "m_techTreeButton", techTree,
            "m_optionsButton", tab("OptionsButton"), "m_ffaButton", tab("FFAButton"));
        // The menu bar is wired through the PlayerMenu instance after Make has created it.
        WireMenuBar(UI.PlayerMenu.Instance);
    }
}
