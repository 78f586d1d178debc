/*
 * Handles in-app purchases through Unibill and keeps purchases whose server verification needs a
 * retry. Awake hooks the Unibill callbacks, initialises it and reloads a JSON queue of such
 * purchases from persistent storage. A completed purchase is remembered as m_previousPurchase and
 * sent to the server, and RegisterPreviousItemForRetry appends it to the queue and saves it. Each
 * time the PlayerMenu scene loads, queued receipts are verified again one at a time from the
 * front, and each success removes that entry, saves the file and starts the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Unibill;
using UI.Popup;
using UnityEngine;

public class Biller : BehaviourSingleton<Biller>
{
    /// <summary>
    /// Cached right after Initialise; BuyItem searches it by id.
    /// </summary>
    private PurchasableItem[] m_items;
    /// <summary>
    /// Holds only the latest purchase, so a newer purchase replaces it before it is registered for
    /// retry.
    /// </summary>
    private PurchaseDataClass m_previousPurchase;
    /// <summary>
    /// Mirrors PurchaseQueue.json; index 0 is the entry sent for verification.
    /// </summary>
    private List<PurchaseDataClass> m_queuedPurchases = new List<PurchaseDataClass>();

    public class PurchaseDataClass
    {
        public string itemId;
        public string platform;
        public string receipe;

    }


    protected override void Awake()
    {
        base.Awake();
        // Only when base.Awake left m_isDestroyed false are the callbacks hooked and the queue
        // loaded.
        if (m_isDestroyed == false)
        {

            Unibiller.onBillerReady += onBillerReady;
            Unibiller.onTransactionsRestored += onTransactionsRestored;
            Unibiller.onPurchaseFailed += onFailed;
            Unibiller.onPurchaseCompleteEvent += onPurchased;
            Unibiller.onPurchaseDeferred += onDeferred;
            Unibiller.Initialise();

            m_items = Unibiller.AllPurchasableItems;

            if (File.Exists(Application.persistentDataPath + "/PurchaseQueue/PurchaseQueue.json"))
            {
                string result = File.ReadAllText(Application.persistentDataPath + "/PurchaseQueue/PurchaseQueue.json");
                m_queuedPurchases = JsonConvert.DeserializeObject<List<PurchaseDataClass>>(result);
            }
        }


    }

    /// <summary>
    /// Unity calls this after each scene load; retries run only when the loaded scene is
    /// PlayerMenu.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (Application.loadedLevelName.Equals("PlayerMenu"))
        {
            ValidateOldReceipt();
        }
    }

    private void RefreshReceipts()
    {
        Unibiller.getAppleExtensions().refreshAppReceipt();
        ValidateOldReceipt();
    }


    private void onBillerReady(UnibillState state)
    {
        Debug.Log("onBillerReady:" + state);
    }

    private void onTransactionsRestored(bool success)
    {
        Debug.Log("Transactions restored.");
    }


    private void onPurchased(PurchaseEvent e)
    {

        Debug.Log("Purchase OK: " + e.PurchasedItem.Id);
        Debug.Log("Receipt received.");

        Debug.Log(string.Format("{0} has now been purchased {1} times.",
            e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));
        string platform = "none";

        string receipe = e.Receipt;

        //BEWARE, do never use PlatformID.anyore
        platform = "google";

        m_previousPurchase = new PurchaseDataClass();
        m_previousPurchase.platform = platform;
        m_previousPurchase.itemId = e.PurchasedItem.Id;
        m_previousPurchase.receipe = receipe;
        ServerManager.Instance.VerifyPurchase(e.PurchasedItem.Id, platform, receipe);
    }

    /// <summary>
    /// Deferred and failed purchases are both reported as an unsuccessful, player-cancelled bundle
    /// purchase, differing only in reason.
    /// </summary>
    private void onDeferred(PurchasableItem item)
    {
        Debug.Log("Purchase deferred blud: " + item.Id);
        ServerManager.BundlePurchaseEvent e = new ServerManager.BundlePurchaseEvent();
        e.success = false;
        e.reason = "Deferred";
        e.playerCancel = true;
        EventManager.Send<ServerManager.BundlePurchaseEvent>(e);
    }

    private void onFailed(PurchaseFailedEvent item)
    {
        Debug.Log("Purchase failed: " + item.PurchasedItem.Id + " reason: " + item.Reason);
        ServerManager.BundlePurchaseEvent e = new ServerManager.BundlePurchaseEvent();
        e.success = false;
        e.reason = "Failed";
        e.playerCancel = true;
        EventManager.Send<ServerManager.BundlePurchaseEvent>(e);
    }

    /// <summary>
    /// Linear search by Id; the first match is the item purchased.
    /// </summary>
    public void BuyItem(string id)
    {
        PurchasableItem item = null;
        for (int i = 0; i < m_items.Length; i++)
        {

            if (m_items[i].Id.Equals(id))
            {
                item = m_items[i];
                break;
            }
        }
        Unibiller.initiatePurchase(item);

    }

    /// <summary>
    /// Appends the remembered purchase and rewrites the queue file at once, so it survives a
    /// restart.
    /// </summary>
    public void RegisterPreviousItemForRetry(string result)
    {
        m_queuedPurchases.Add(m_previousPurchase);
        WritePurchaseQueue();
    }

    /// <summary>
    /// Attaches a one-shot listener and shows the loading popup before the server call; only the
    /// first queued entry is sent.
    /// </summary>
    private void ValidateOldReceipt()
    {
        if (m_queuedPurchases.Count > 0)
        {
            EventManager.Attach<ServerManager.BundlePurchaseEvent>(OnQueuePurchaseCompleted);
            PopupManager.Instance.ShowLoadPopup();
            ServerManager.Instance.VerifyQueuedPurchase(m_queuedPurchases[0].itemId, m_queuedPurchases[0].platform, m_queuedPurchases[0].receipe);
        }
    }

    /// <summary>
    /// The gain is computed before hard currency is overwritten; both currencies take the server
    /// values even on failure, and a failed entry stays queued until the next PlayerMenu load.
    /// </summary>
    private void OnQueuePurchaseCompleted(ServerManager.BundlePurchaseEvent e)
    {
        EventManager.Detach<ServerManager.BundlePurchaseEvent>(OnQueuePurchaseCompleted);
        PopupManager.Instance.HideLoadPopup();
        int gain = e.newHardValue - PlayerData.hardCurrency;
        PlayerData.softCurrency = e.newSoftValue;
        PlayerData.hardCurrency = e.newHardValue;
        if (e.success)
        {
            PopupManager.Instance.ShowHardCurrencyGain(gain);
            AnalyticsManager.Instance.TrackBundlePurchase(m_queuedPurchases[0].itemId);
            AnalyticsManager.Instance.TrackHardGain(AnalyticsManager.HS_SHOP, m_queuedPurchases[0].itemId, gain);
            QueuedValidationSucceeded();
            ValidateOldReceipt();
        }
    }
    public void QueuedValidationSucceeded()
    {
        m_queuedPurchases.RemoveAt(0);
        WritePurchaseQueue();
    }

    /// <summary>
    /// Creates the folder when needed and overwrites the whole file with the current queue.
    /// </summary>
    private void WritePurchaseQueue()
    {
        string queuedPurchases = JsonConvert.SerializeObject(m_queuedPurchases);
        if (!Directory.Exists(Application.persistentDataPath + "/PurchaseQueue"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/PurchaseQueue");
        }
        File.WriteAllText(Application.persistentDataPath + "/PurchaseQueue/PurchaseQueue.json", queuedPurchases);
    }
}
