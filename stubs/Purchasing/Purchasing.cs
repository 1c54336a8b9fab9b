// Stand-in for Unity IAP (the store's billing): it answers unpaid. A purchase fails unless a
// test's own call has allowed payments; it records the purchases that the game confirms.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseFailureReason { PurchasingUnavailable, PaymentDeclined, ProductUnavailable, UserCancelled, Unknown }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
    }

    /// <summary>The store: takes purchases and confirmations.</summary>
    public class StoreController
    {
        static StoreController s_instance;

        public static StoreController Instance { get { return s_instance ?? (s_instance = new StoreController()); } }

        bool m_paymentsAllowed;

        /// <summary>The ids of the purchases confirmed, in order.</summary>
        public readonly List<string> confirmed = new List<string>();

        /// <summary>A test only: from now on the player pays (or not). No start or setting calls it.</summary>
        public void HostAllowPayments(bool allowed) { m_paymentsAllowed = allowed; }

        public void InitiatePurchase(string productId, Action<Product> onPaid, Action<Product, PurchaseFailureReason> onFailed)
        {
            var product = new Product { definition = new ProductDefinition { id = productId } };
            Debug.Log("[Store] purchase " + productId + (m_paymentsAllowed ? " paid" : " declined"));
            if (m_paymentsAllowed) onPaid(product);
            else onFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public void ConfirmPendingPurchase(Product product) { confirmed.Add(product.definition.id); }

        internal static void Reset() { s_instance = null; }
    }
}
