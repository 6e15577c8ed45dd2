// Stand-in for Unity IAP (UnityEngine.Purchasing): initialises at once with the products the
// game configures and hands each purchase to UnityPurchasing.Store, whose default declines it
// (OnPurchaseFailed, PaymentDeclined). Nothing here completes a purchase. Product metadata comes
// from the settings IAP_CURRENCY (default USD) and IAP_PRICE (default 0.99).
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider { }

    /// <summary>The store that answers purchases; replaceable through UnityPurchasing.Store.</summary>
    public interface IPurchaseStore
    {
        void Purchase(Product product, string payload, IStoreListener listener);
    }

    public class DecliningStore : IPurchaseStore
    {
        /// <summary>
        /// Every purchase is declined with PaymentDeclined, and no store purchase flow is opened.
        /// </summary>
        public void Purchase(Product product, string payload, IStoreListener listener)
        {
            Debug.Log("[IAP] purchase declined: " + product.definition.id);
            listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }

    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { UserCancelled = 4, PaymentDeclined = 5 }
    public enum InitializationFailureReason { }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class FakeStore { public const string Name = "fake"; }

    public class ProductDefinition
    {
        public string id { get; set; }
        public string storeSpecificId { get; set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; set; }
        public decimal localizedPrice { get; set; }
        public string isoCurrencyCode { get; set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; set; }
        public ProductMetadata metadata { get; set; }
        public bool availableToPurchase { get; set; }
        public string receipt { get; set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
        public string transactionID { get; set; }
    }

    public class ProductCollection
    {
        private readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

        internal void Add(Product product) { byId[product.definition.id] = product; }

        public Product WithID(string id)
        {
            Product product;
            return id != null && byId.TryGetValue(id, out product) ? product : null;
        }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public class IDs
    {
        internal readonly Dictionary<string, string> StoreIds = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) StoreIds[store] = id;
        }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored here; Unity IAP uses them to choose the store.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // The store comes from the platform alone: AppleAppStore on iPhone, GooglePlay
            // anywhere else. Example: with IDs.Add("x.ios", AppleAppStore.Name) on Android, no
            // GooglePlay entry is found and storeSpecificId falls back to id.
            string store = Application.platform == RuntimePlatform.IPhonePlayer ? AppleAppStore.Name : GooglePlay.Name;
            string storeId;
            if (storeIDs == null || !storeIDs.StoreIds.TryGetValue(store, out storeId)) storeId = id;
            Products.Add(new ProductDefinition { id = id, storeSpecificId = storeId });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers every purchase. The default declines; only a test may set another.</summary>
        public static IPurchaseStore Store { get; set; } = new DecliningStore();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            string currency = Environment.GetEnvironmentVariable("IAP_CURRENCY") ?? "USD";
            // Every product gets this one price and currency instead of localized metadata fetched
            // from the store.
            decimal price = decimal.Parse(Environment.GetEnvironmentVariable("IAP_PRICE") ?? "0.99", CultureInfo.InvariantCulture);
            var controller = new Controller(listener);
            foreach (ProductDefinition definition in builder.Products)
            {
                controller.products.Add(new Product
                {
                    definition = definition,
                    availableToPurchase = true,
                    metadata = new ProductMetadata
                    {
                        isoCurrencyCode = currency,
                        localizedPrice = price,
                        localizedPriceString = price.ToString("0.00", CultureInfo.InvariantCulture),
                    },
                });
            }
            Debug.Log("[IAP] initialized with " + builder.Products.Count + " products");
            // OnInitialized runs synchronously inside Initialize; in Unity IAP it arrives later.
            listener.OnInitialized(controller, controller);
        }

        private class Controller : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public Controller(IStoreListener listener)
            {
                this.listener = listener;
                products = new ProductCollection();
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product, string payload)
            {
                Debug.Log("[IAP] purchase " + product.definition.storeSpecificId + " payload=" + payload);
                Store.Purchase(product, payload, listener);
            }

            public void ConfirmPendingPurchase(Product product)
            {
                // Only logs the confirmation; no pending transaction is finished.
                Debug.Log("[IAP] confirm " + product.definition.storeSpecificId);
            }
        }
    }

    /// <summary>Unity IAP's JSON helpers for receipts.</summary>
    public static class MiniJsonExtensions
    {
        public static Dictionary<string, object> HashtableFromJson(this string json)
        {
            // Newtonsoft leaves nested objects as JObject and arrays as JArray, where Unity IAP's
            // MiniJson gives Dictionary<string, object> and List<object>.
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }

        public static string GetString(this Dictionary<string, object> dic, string key, string defaultValue)
        {
            object value;
            return dic.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }
    }
}
