/*
 * A ship category button for the shipyard. Init sets its lock, new flap, name, icon and required
 * level range from a list of blueprints. A click closes the doors and, once they are closed, opens
 * the buy view filtered to those blueprints.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Data;
using Utils;

namespace UI
{
    public class ShipCategory : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Image m_icon;
        [SerializeField]
        private UnityEngine.UI.Image m_lock;
        [SerializeField]
        private GameObject m_newFlap;
        [SerializeField]
        private UnityEngine.UI.Text m_categoryText;
        [SerializeField]
        private UnityEngine.UI.Text m_levelText;
        [SerializeField]
        private UnityEngine.UI.Button m_button;

        private List<Blueprint> m_list;

        private string m_shipToGoTo;

        public void Init(Blueprint.ShipCategory shipCategory, List<Blueprint> blueprints, bool isInteractable, bool showName, bool showNewFlap, string shipToGoTo)
        {
            m_button.interactable = isInteractable;
            m_lock.gameObject.SetActive(!isInteractable);
            m_newFlap.SetActive(showNewFlap);

            if(showNewFlap)
            {
                // The ship to jump to is kept only along with the new flap; otherwise an empty
                // name is passed to ShopSlotWithShip later.
                m_shipToGoTo = shipToGoTo;
            } else
            {
                m_shipToGoTo = string.Empty;
            }

            m_list = blueprints;
            m_categoryText.text = showName ? BlueprintDatabase.Instance.LocalizedCategoryName(shipCategory) : "?";
            m_icon.sprite = BlueprintDatabase.Instance.CategoryIcon(shipCategory);
            // The range comes from the blueprints' required levels: levels 3, 7 and 5 give "3 -
            // 7". An empty list makes Min throw InvalidOperationException.
            int min = blueprints.Min(e => e.requiredLevel);
            int max = blueprints.Max(e => e.requiredLevel);
            m_levelText.text = Localizer.Instance.Convert("%LEVEL% ") + min + " - " + max;
        }

        public void OnClick()
        {
            Doors.Instance.CloseWithCallback(OnDoorsClosed);
        }

        private void OnDoorsClosed()
        {

            // Runs from the doors' close callback rather than directly from OnClick, so the view
            // switch waits until the doors report closed.
            ShipyardUI.Instance.ShowBuyUI();
            ShipyardUI.Instance.UpdateShips(true, m_list);
            ShipyardUI.Instance.ShopSlotWithShip(m_shipToGoTo);
            ShipPurchaseCategorySelector.Instance.HideInstant();
        }
    }
}
