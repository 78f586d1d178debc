/*
 * Lets the player close this popup and open the shop instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class NotEnoughHardPopup : Popup
	{

		public void CloseAndShowShop()
		{
            Close();
            PopupManager.Instance.ShowShop();	
		}
	}
}
