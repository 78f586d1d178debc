/*
 * On enable, lists Settings' in-app products, numbered from 1 in the order they are enumerated.
 * Their keys are kept in m_products so that Buy can map a number back to a product for Biller. The
 * server's BundlePurchaseEvent then sets the status text. On success it also shows the crystal
 * gain, reports analytics and overwrites PlayerData's currencies. shopOpen and the event
 * subscription last exactly as long as the popup is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    /// <summary>
    /// Lists the products and buys them through Biller; shopOpen while it is open.
    /// </summary>
    public class ShopPopup : Popup
    {
        public static bool shopOpen;

        [SerializeField]
        private Text m_productsText;
        [SerializeField]
        private Text m_statusText;

        private readonly List<string> m_products = new List<string>();

        private void OnEnable()
        {
            shopOpen = true;
            EventManager.Attach<ServerManager.BundlePurchaseEvent>(OnPurchase);
            m_products.Clear();
            m_productsText.text = string.Empty;
            foreach (KeyValuePair<string, int> iap in Settings.Instance.iaps)
            {
                // Each line uses the list position before the key is added, so the first line
                // reads "1. 100 crystals (key)".
                m_productsText.text += (m_products.Count + 1) + ". " + iap.Value + " crystals (" + iap.Key + ")\n";
                m_products.Add(iap.Key);
            }
        }

        private void OnDisable()
        {
            shopOpen = false;
            EventManager.Detach<ServerManager.BundlePurchaseEvent>(OnPurchase);
        }

        /// <summary>
        /// Buys the product at that place in the list, counted from 1.
        /// </summary>
        public void Buy(int index)
        {
            m_statusText.text = "Purchasing...";
            // Number 1 reads m_products[0]; 0 or a number past the product count throws.
            BehaviourSingleton<Biller>.Instance.BuyItem(m_products[index - 1]);
        }

        /// <summary>
        /// A verified purchase brings the server's currency values.
        /// </summary>
        private void OnPurchase(ServerManager.BundlePurchaseEvent e)
        {
            m_statusText.text = e.success ? "Purchase complete" : "Purchase failed";
            if (e.success)
            {
                // The gain is worked out before PlayerData is overwritten: holding 50 with a new
                // value of 150 shows 100.
                int gain = e.newHardValue - PlayerData.hardCurrency;
                PopupManager.Instance.ShowHardCurrencyGain(gain);
                AnalyticsManager.Instance.TrackBundlePurchase(e.bundle);
                AnalyticsManager.Instance.TrackHardGain(AnalyticsManager.HS_SHOP, e.bundle, gain);
                PlayerData.softCurrency = e.newSoftValue;
                PlayerData.hardCurrency = e.newHardValue;
            }
        }
    }
}
