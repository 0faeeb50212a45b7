// Plain stand-in for Unity IAP (the UnityEngine.Purchasing billing service), not its code: the members the game
// calls. There is no store on this machine: the store initializes with the products the game configures (no
// prices: the store would give them), and every purchase ends unpaid (OnPurchaseFailed, PurchasingUnavailable).
// Only a test makes a purchase paid, with StoreStandIn.Pay. As in Unity IAP, the store answers the listener
// on a later frame, from a hidden GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }
    }

    // The store's description of a product; no store here, so no price.
    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }

        public string localizedPriceString { get; internal set; } = string.Empty;
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; } = new ProductMetadata();

        public bool availableToPurchase => true;

        // Set while a paid purchase of the product is being processed (a Unity receipt: Store, TransactionID, Payload).
        public string transactionID { get; internal set; }

        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> _products;

        internal ProductCollection(List<Product> products)
        {
            _products = products;
        }

        internal IEnumerable<Product> All => _products;

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);

        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // The listener hears OnInitialized on the next frame.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            var store = new StandInStoreController(listener, builder.Products.Select(d => new Product(d)).ToList());
            StoreStandIn.Current = store;
            StoreStandIn.Later(() => listener.OnInitialized(store, store));
        }
    }

    internal sealed class StandInStoreController : IStoreController, IExtensionProvider
    {
        internal readonly IStoreListener Listener;
        internal readonly HashSet<string> Pending = new HashSet<string>();

        internal StandInStoreController(IStoreListener listener, List<Product> products)
        {
            Listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; private set; }

        // Nobody pays here: the purchase fails on the next frame.
        public void InitiatePurchase(Product product)
        {
            StoreStandIn.Later(() => Listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null && product.transactionID != null)
            {
                Pending.Remove(product.transactionID);
            }
        }
    }

    // For tests: the paid purchases that no store can make here.
    public static class StoreStandIn
    {
        internal static StandInStoreController Current;
        private static Runner _runner;

        // Hands a paid purchase of a configured product to the initialized store's listener (ProcessPurchase) at once,
        // with a Unity receipt {"Store", "TransactionID", "Payload"}; returns the listener's answer. A Pending purchase
        // stays pending until the game confirms it (ConfirmPendingPurchase).
        public static PurchaseProcessingResult Pay(string productId, string transactionId, string payload, string store = "GooglePlay")
        {
            if (Current == null)
            {
                throw new InvalidOperationException("The store is not initialized");
            }
            Product product = Current.products.WithID(productId);
            if (product == null)
            {
                throw new ArgumentException("Unknown product: " + productId, nameof(productId));
            }
            product.transactionID = transactionId;
            product.receipt = "{\"Store\":" + Quote(store) + ",\"TransactionID\":" + Quote(transactionId) + ",\"Payload\":" + Quote(payload) + "}";
            PurchaseProcessingResult result = Current.Listener.ProcessPurchase(new PurchaseEventArgs(product));
            if (result == PurchaseProcessingResult.Pending)
            {
                Current.Pending.Add(transactionId);
            }
            return result;
        }

        // The transactions the game has not yet confirmed.
        public static IEnumerable<string> PendingTransactions => Current == null ? Enumerable.Empty<string>() : Current.Pending.ToArray();

        private static string Quote(string s)
        {
            return System.Text.Json.JsonSerializer.Serialize(s ?? string.Empty);
        }

        internal static void Later(Action action)
        {
            if (!_runner)
            {
                var go = new GameObject("IAPUtil");
                Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<Runner>();
            }
            _runner.StartCoroutine(NextFrame(action));
        }

        private static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }

        private sealed class Runner : MonoBehaviour
        {
        }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}
