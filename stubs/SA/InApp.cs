// Stand-in for Stan's Assets Ultimate Mobile in-app billing (SA.CrossPlatform.InApp) and Android Native billing
// (SA.Android.Vending.Billing): purchases answer unpaid (Failed); only a test's BillingTestHooks call lets one pass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SA.Android.Vending.Billing;
using SA.Foundation.Templates;
using UnityEngine;

namespace SA.CrossPlatform.InApp
{
    public enum UM_TransactionState { Purchased, Deferred, Failed }

    public interface UM_iTransaction
    {
        UM_TransactionState State { get; }
        string ProductId { get; }
    }

    public interface UM_iTransactionObserver
    {
        void OnTransactionUpdated(UM_iTransaction transaction);
        void OnRestoreTransactionsComplete(SA_Result result);
    }

    public interface UM_iProduct
    {
        string Id { get; }
        string Price { get; }
        long PriceInMicros { get; }
    }

    /// <summary>Test hooks for billing. Only a test calls these.</summary>
    public static class BillingTestHooks
    {
        /// <summary>The next AddPayment of this sku answers Purchased, and its receipt counts as paid for the server.</summary>
        public static void ApproveNextPurchase(string sku)
        {
            UM_InAppService.Sync();
            UM_InAppService.approved.Add(sku);
        }
    }

    public static class UM_InAppService
    {
        internal static readonly HashSet<string> approved = new HashSet<string>();
        static int generation = -1;
        // One client for the process: the game's store manager registers its observer once (a static that survives
        // EngineHost.Reset), so only the purchases and test approvals are reset.
        static readonly UM_InAppClient client = new UM_InAppClient();

        internal static void Sync()
        {
            if (generation == EngineHost.Generation) return;
            generation = EngineHost.Generation;
            approved.Clear();
            AN_Billing.Inventory = new AN_Inventory();
        }

        public static UM_InAppClient Client { get { Sync(); return client; } }
    }

    public class UM_InAppClient
    {
        class Transaction : UM_iTransaction
        {
            public UM_TransactionState State { get; set; }
            public string ProductId { get; set; }
        }

        class Product : UM_iProduct
        {
            public string Id { get; set; }
            public string Price { get { return "0.00"; } }
            public long PriceInMicros { get { return 0; } }
        }

        static readonly string[] SkuKeys = { "store_google", "storegoogle", "playstore" };
        UM_iTransactionObserver observer;
        List<UM_iProduct> products;

        /// <summary>The store products named in data/title.json (price 0: the store's prices are not known here).</summary>
        public List<UM_iProduct> Products
        {
            get
            {
                if (products == null)
                {
                    var skus = new HashSet<string>();
                    string file = EngineHost.DataPath == null ? null : Path.Combine(EngineHost.DataPath, "title.json");
                    if (file != null && File.Exists(file)) CollectSkus(JToken.Parse(File.ReadAllText(file)), skus);
                    products = skus.OrderBy(s => s).Select(s => (UM_iProduct)new Product { Id = s }).ToList();
                }
                return products;
            }
        }

        static void CollectSkus(JToken token, HashSet<string> skus)
        {
            if (token is JProperty p && SkuKeys.Contains(p.Name) && p.Value.Type == JTokenType.String)
            {
                string sku = (string)p.Value;
                if (sku != "" && sku != "null") skus.Add(sku);
            }
            else if (token.Type == JTokenType.String)
            {
                string text = ((string)token).Trim();
                if (text.StartsWith("{") || text.StartsWith("["))
                {
                    try { CollectSkus(JToken.Parse(text), skus); } catch (Newtonsoft.Json.JsonException) { }
                }
            }
            foreach (JToken child in token.Children()) CollectSkus(child, skus);
        }

        public void Connect(Action<SA_Result> callback)
        {
            // Connect always succeeds here, unlike a device store, where billing can be
            // unavailable.
            EngineHost.Post(() => callback(new SA_Result()));
        }

        public void SetTransactionObserver(UM_iTransactionObserver transactionObserver)
        {
            observer = transactionObserver;
        }

        /// <summary>
        /// No store dialog: the payment fails unless ApproveNextPurchase named this sku, and each
        /// approval serves one payment only.
        /// </summary>
        public void AddPayment(string sku)
        {
            EngineHost.Post(() =>
            {
                bool paid = UM_InAppService.approved.Remove(sku);
                if (paid)
                {
                    string id = Guid.NewGuid().ToString("N");
                    string json = new JObject { ["orderId"] = "TEST." + id, ["productId"] = sku, ["purchaseToken"] = "token-" + id }.ToString(Newtonsoft.Json.Formatting.None);
                    AN_Billing.Inventory.purchases[sku] = new AN_Purchase(json, "test-signature-" + id);
                    PlayFab.PlayFabServer.PaidReceipts.Add(json);
                }
                var transaction = new Transaction { ProductId = sku, State = paid ? UM_TransactionState.Purchased : UM_TransactionState.Failed };
                Debug.Log("[UM_InApp] Payment " + sku + ": " + transaction.State);
                if (observer != null) observer.OnTransactionUpdated(transaction);
            });
        }

        public void FinishTransaction(UM_iTransaction transaction)
        {
            Debug.Log("[UM_InApp] Finished transaction " + (transaction == null ? "(none)" : transaction.ProductId));
        }
    }
}

namespace SA.Android.Vending.Billing
{
    public class AN_Purchase
    {
        public string OriginalJson { get; private set; }
        public string Signature { get; private set; }
        public AN_Purchase(string originalJson, string signature) { OriginalJson = originalJson; Signature = signature; }
    }

    public class AN_Product
    {
        public string PriceCurrencyCode { get { return "EUR"; } }
        public long PriceAmountMicros { get { return 0; } }
    }

    public class AN_Inventory
    {
        internal readonly Dictionary<string, AN_Purchase> purchases = new Dictionary<string, AN_Purchase>();

        public AN_Purchase GetPurchaseByProductId(string productId)
        {
            AN_Purchase purchase;
            return purchases.TryGetValue(productId, out purchase) ? purchase : null;
        }

        /// <summary>
        /// Any id, even an unknown one, gets a product priced 0 in EUR, unlike Google Play billing,
        /// which gives the product's own price and currency.
        /// </summary>
        public AN_Product GetProductById(string productId) { return new AN_Product(); }
    }

    public static class AN_Billing
    {
        static AN_Inventory inventory;
        public static AN_Inventory Inventory
        {
            get { SA.CrossPlatform.InApp.UM_InAppService.Sync(); return inventory; }
            internal set { inventory = value; }
        }

        public static void Consume(AN_Purchase purchase, Action<SA_Result> callback)
        {
            foreach (var pair in Inventory.purchases.Where(p => p.Value == purchase).ToList()) Inventory.purchases.Remove(pair.Key);
            EngineHost.Post(() => callback(new SA_Result()));
        }
    }
}
