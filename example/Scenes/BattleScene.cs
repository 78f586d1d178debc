// BattleScene: the versus intro, the camera, the damage numbers, the tips and the result popup
// (its panel hidden until the result; OkButton goes back to the menu, SellButton takes the sale the
// server offered), the pause and continue buttons; BattleManager plays the battle meters on the
// object named UI.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void BattleScene()
    {
        Make<Animator>("UI", null);
        TextMesh damageText = Prefab<TextMesh>("DamageText");
        damageText.gameObject.AddComponent<DamageCounterText>();
        Make<DamageCounter>("DamageCounter", null, "m_textMeshPrefab", damageText);
        Make<BattleIntro>("BattleIntro", null);
        Make<BattleCameraController>("BattleCameraController", null, "m_camera", Make<Camera>("BattleCamera", null));
        Make<TipManager>("TipManager", null);
        var panel = new GameObject("ResultPanel");
        panel.SetActive(false);
        Button ok = Make<Button>("OkButton", panel.transform);
        Button sell = Make<Button>("SellButton", panel.transform);
        BattleResultPopup popup = Make<BattleResultPopup>("BattleResultPopup", null, "m_panel", panel,
            "m_resultText", Make<Text>("ResultText", panel.transform), "m_reasonText", Make<Text>("ReasonText", panel.transform),
            "m_rewardText", Make<Text>("RewardText", panel.transform), "m_ratingText", Make<Text>("RatingText", panel.transform),
            "m_tipText", Make<Text>("TipText", panel.transform), "m_okButton", ok, "m_sellButton", sell,
            "m_sellText", Make<Text>("SellText", panel.transform), "m_emptiedText", Make<Text>("EmptiedText", panel.transform));
        panel.transform.SetParent(popup.transform);
        ok.onClick.AddListener(popup.OnOk);
        sell.onClick.AddListener(popup.SellShip);
        Make<Button>("PauseButton", null).onClick.AddListener(BattleManager.Instance.PauseBattle);
        Make<Button>("ContinueButton", null).onClick.AddListener(BattleManager.Instance.ContinueBattle);
    }
}
