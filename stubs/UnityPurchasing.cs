// Stand-in for the engine's purchasing module and the store behind it (billing): not the real module.
// Only the members IAPManager calls, under the module's own names. The host lists each product as a
// store's console would hold it (FakeStore.List). It answers unpaid: a purchase fails and a restore
// restores nothing, unless a test's own call has marked that product as paid (FakeStore.MarkPaid).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }

    public class ProductMetadata
    {
        public readonly string localizedPriceString, localizedTitle, localizedDescription;

        public ProductMetadata(string priceString, string title, string description)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
        }
    }

    public class ProductDefinition
    {
        public readonly string id;
        public ProductDefinition(string id) => this.id = id;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public bool hasReceipt => FakeStore.paid.Contains(definition.id);
    }

    public class ProductCollection
    {
        public Product[] all;
        public Product WithID(string id) => Array.Find(all, product => product.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        public PurchaseEventArgs(Product product) => purchasedProduct = product;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ids = new List<string>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ids.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Connects at once: the listener hears OnInitialized with the store's listing of each product.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            FakeStore store = new FakeStore(listener, builder.ids);
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The store: what its console lists, and what the user has paid for.</summary>
    public class FakeStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static readonly Dictionary<string, ProductMetadata> listings = new Dictionary<string, ProductMetadata>();
        internal static readonly HashSet<string> paid = new HashSet<string>();
        readonly IStoreListener listener;

        public ProductCollection products { get; } = new ProductCollection();

        public static void List(string id, ProductMetadata metadata) => listings[id] = metadata;

        /// <summary>For a test's own call only: the user has paid for this product.</summary>
        public static void MarkPaid(string id) => paid.Add(id);

        public static void Clear()
        {
            listings.Clear();
            paid.Clear();
        }

        internal FakeStore(IStoreListener listener, IEnumerable<string> ids)
        {
            this.listener = listener;
            products.all = ids.Select(id => new Product
            {
                definition = new ProductDefinition(id),
                metadata = listings.TryGetValue(id, out ProductMetadata metadata) ? metadata : new ProductMetadata("", "", "")
            }).ToArray();
        }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product.hasReceipt)
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            else
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in products.all.Where(p => p.hasReceipt))
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            callback(true);
        }
    }
}
