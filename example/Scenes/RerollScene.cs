// RerollScene: the rival shown before a league battle, with the Reroll and Fight buttons.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void RerollScene()
    {
        Camera camera = Make<Camera>("RerollCamera", null);
        Button reroll = Make<Button>("Reroll", null);
        reroll.onClick.AddListener(reroll.gameObject.AddComponent<RerollButton>().Reroll);
        Button fight = Make<Button>("Fight", null);
        fight.onClick.AddListener(fight.gameObject.AddComponent<RerollButton>().Fight);
        Make<RerollManager>("RerollManager", null, "m_shipPrefab", Prefab<Ship>("Ship"), "m_camera", camera,
            "m_rerollButton", reroll, "m_fightButton", fight);
    }
}
