// Stand-in for the Unibill in-app purchase SDK (Unibill, Unibiller): a billing stand-in that answers unpaid. The
// products are the game's six packages; a purchase fails unless a test has called
// Unibiller.CompleteNextPurchaseForTest first.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unibill
{
    public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

    public class PurchasableItem
    {
        public string Id { get; }
        public string name { get; }

        internal PurchasableItem(string id, string name)
        {
            Id = id;
            this.name = name;
        }
    }

    public class PurchaseEvent
    {
        public PurchasableItem PurchasedItem { get; }
        public string Receipt { get; }

        internal PurchaseEvent(PurchasableItem item, string receipt)
        {
            PurchasedItem = item;
            Receipt = receipt;
        }
    }

    public class PurchaseFailedEvent
    {
        public PurchasableItem PurchasedItem { get; }
        public string Reason { get; }

        internal PurchaseFailedEvent(PurchasableItem item, string reason)
        {
            PurchasedItem = item;
            Reason = reason;
        }
    }

    public class AppleExtensions
    {
        public void refreshAppReceipt()
        {
            Debug.Log("Unibill refreshAppReceipt");
        }
    }

    public static class Unibiller
    {
#pragma warning disable 67 // never raised by the stand-in
        public static event Action<bool> onTransactionsRestored;
        public static event Action<PurchasableItem> onPurchaseDeferred;
#pragma warning restore 67
        public static event Action<UnibillState> onBillerReady;
        public static event Action<PurchaseFailedEvent> onPurchaseFailed;
        public static event Action<PurchaseEvent> onPurchaseCompleteEvent;

        private static readonly Dictionary<string, int> s_counts = new Dictionary<string, int>();
        private static string s_nextReceipt;

        /// <summary>The game's packages (ConfigData.iaps keys), com.melrenix.stardom.package1 to package6.</summary>
        public static PurchasableItem[] AllPurchasableItems { get; } = new[]
        {
            new PurchasableItem("com.melrenix.stardom.package1", "Package 1"),
            new PurchasableItem("com.melrenix.stardom.package2", "Package 2"),
            new PurchasableItem("com.melrenix.stardom.package3", "Package 3"),
            new PurchasableItem("com.melrenix.stardom.package4", "Package 4"),
            new PurchasableItem("com.melrenix.stardom.package5", "Package 5"),
            new PurchasableItem("com.melrenix.stardom.package6", "Package 6"),
        };

        public static void Initialise()
        {
            if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
        }

        /// <summary>Test hook: the next initiatePurchase completes, with this receipt, instead of failing.</summary>
        public static void CompleteNextPurchaseForTest(string receipt)
        {
            s_nextReceipt = receipt;
        }

        /// <summary>Raises onPurchaseFailed ("Payment not completed"), or onPurchaseCompleteEvent when a test has
        /// armed it. The item is passed on as given, even null.</summary>
        public static void initiatePurchase(PurchasableItem item)
        {
            string receipt = s_nextReceipt;
            s_nextReceipt = null;
            if (receipt == null)
            {
                Debug.Log("Unibill purchase of " + (item == null ? "null" : item.Id) + ": Payment not completed");
                if (onPurchaseFailed != null) onPurchaseFailed(new PurchaseFailedEvent(item, "Payment not completed"));
                return;
            }
            if (item != null) s_counts[item.Id] = GetPurchaseCount(item) + 1;
            Debug.Log("Unibill purchase of " + (item == null ? "null" : item.Id) + ": completed");
            if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(item, receipt));
        }

        /// <summary>How many purchases of the item have completed.</summary>
        public static int GetPurchaseCount(PurchasableItem item)
        {
            return s_counts.TryGetValue(item.Id, out int n) ? n : 0;
        }

        public static AppleExtensions getAppleExtensions() => new AppleExtensions();
    }
}
