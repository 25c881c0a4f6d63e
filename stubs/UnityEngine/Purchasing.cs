// Stands in for Unity IAP (UnityEngine.Purchasing): the store initializes with the defined products, each listed at 0.99 USD; every purchase answers unpaid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition { public string id { get; internal set; } public ProductType type { get; internal set; } }
    /// <summary>
    /// Every product shows this fixed price, whereas Unity IAP fills the metadata from the store.
    /// </summary>
    public class ProductMetadata { public string localizedPriceString { get; internal set; } = "0.99 USD"; }
    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
    }
    public class ProductCollection
    {
        internal List<Product> list = new List<Product>();
        public Product WithID(string id) => list.FirstOrDefault(p => p.definition.id == id);
    }
    public class PurchaseEventArgs { public Product purchasedProduct { get; internal set; } }

    public interface IExtensionProvider { }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal List<Product> products = new List<Product>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new Product { definition = new ProductDefinition { id = id, type = type } });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        class Store : IStoreController, IExtensionProvider
        {
            internal IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();
            public void InitiatePurchase(string productId)
            {
                var p = products.WithID(productId);
                Debug.Log("Store: purchase of " + productId + " is not paid");
                // Every purchase ends in OnPurchaseFailed and ProcessPurchase is never called,
                // unlike Unity IAP, where a paid purchase reaches ProcessPurchase.
                StandIn.MainThread.Post(() => listener.OnPurchaseFailed(p, p == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined));
            }
        }
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var s = new Store { listener = listener };
            s.products.list.AddRange(builder.products);
            StandIn.MainThread.Post(() => listener.OnInitialized(s, s));
        }
    }
}
