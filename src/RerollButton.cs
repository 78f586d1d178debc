/*
 * Button handlers that pass reroll and fight clicks on to the RerollManager singleton.
 */
using UnityEngine;

public class RerollButton : MonoBehaviour 
{
    public void Reroll()
    {
        RerollManager.Instance.Reroll();
    }

    public void Fight()
    {
        RerollManager.Instance.StartBattle();
    }
}
