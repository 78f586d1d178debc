using System;
using UnityEngine;

/// <summary>
/// The new player's flow. Its state is kept as the Achievements stat "FlowState", so it follows
/// the player through the server; a new player starts at Nickname.
/// </summary>
public class FirstTimeFlow : BehaviourSingleton<FirstTimeFlow>
{
    public enum FlowState
    {
        Nickname,
        Build3,
        FirstBattleReady,
        AfterFlow
    }

    /// <summary>
    /// What the menus and the battle do in the current step; the free game's defaults.
    /// </summary>
    public class FlowData
    {
        public bool isMainMenuInteractable = true;
        public bool isTechTreeButtonInteractable = true;
        public bool isMainMenuVisible = true;
        public bool highlightSlotPurchase;
        public bool forceModuleInfoTap;
        public bool fakeBattleResults;
        public Action OnEnterTechTree;
        public Action OnBattleStart;
        public long battleExpGain;
        public int battleSoftGain;
        public int battleHardGain;
    }

    public FlowData data = new FlowData();

    public bool fakeStatistics;
    public long fakeExperience;
    public int fakeSoft;
    public int fakeHard;
    public int fakeLevel;

    public FlowState GetCurrentState()
    {
        return (FlowState)BehaviourSingleton<Achievements>.Instance.Get("FlowState");
    }

    public void SetState(FlowState state)
    {
        BehaviourSingleton<Achievements>.Instance.Set("FlowState", (int)state);
        BehaviourSingleton<Achievements>.Instance.UploadFile();
        BehaviourSingleton<AnalyticsManager>.Instance.TrackTutorial(state);
    }

    public void HideDialog()
    {
    }

    /// <summary>
    /// The fixed rival of the first battle, a Shipyard.SlotData JSON.
    /// </summary>
    public string GetBattleShip()
    {
        return Resources.Load<TextAsset>("FirstBattleShip").text;
    }
}
