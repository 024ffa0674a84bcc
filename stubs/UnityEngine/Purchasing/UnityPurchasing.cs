// Stand-in for Unity IAP's set-up and store (UnityEngine.Purchasing.UnityPurchasing,
// ConfigurationBuilder, StandardPurchasingModule, IStoreListener, IStoreController): no store is
// reached. Initializing succeeds at the next frame with the products the game registered; every
// purchase fails at the next frame as unpaid (PaymentDeclined), unless a test has set
// StandInStoreController.StandInNextPurchaseSucceeds.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    /// <summary>
    /// Gives the store-specific extensions; the stand-in store has none.
    /// </summary>
    public interface IExtensionProvider
    {
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule _instance;

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            if (_instance == null)
            {
                _instance = new StandardPurchasingModule();
            }
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly HashSet<ProductDefinition> _products = new HashSet<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public HashSet<ProductDefinition> products
        {
            get { return _products; }
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// Registers a product; a second one with the same id is ignored.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            foreach (ProductDefinition definition in _products)
            {
                if (definition.id == id)
                {
                    return this;
                }
            }
            _products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// At the next frame calls listener.OnInitialized with the registered products, or
        /// OnInitializeFailed(NoProductsAvailable) when none was registered.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.products)
            {
                products.Add(new Product(definition));
            }

            World.RunNextFrame(delegate ()
            {
                if (products.Count == 0)
                {
                    Debug.Log("UnityPurchasing: no products to initialize");
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }

                Debug.Log("UnityPurchasing: initialized with " + products.Count + " products");
                listener.OnInitialized(new StandInStoreController(listener, products), new StandInExtensionProvider());
            });
        }
    }

    /// <summary>
    /// The store the game talks to after initializing. Nobody pays here: every purchase fails.
    /// </summary>
    public class StandInStoreController : IStoreController
    {
        /// <summary>
        /// Set only by a test's own code: the next purchase succeeds (ProcessPurchase is called)
        /// and the switch turns itself off. Default false; the game and the start never set it.
        /// </summary>
        public static bool StandInNextPurchaseSucceeds = false;

        private readonly IStoreListener _listener;
        private readonly ProductCollection _products;

        internal StandInStoreController(IStoreListener listener, List<Product> products)
        {
            _listener = listener;
            _products = new ProductCollection(products);
        }

        public ProductCollection products
        {
            get { return _products; }
        }

        /// <summary>
        /// Answers at the next frame: OnPurchaseFailed(PaymentDeclined), or ProcessPurchase if a
        /// test set StandInNextPurchaseSucceeds.
        /// </summary>
        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.LogWarning("UnityPurchasing: trying to purchase a null product");
                return;
            }

            bool succeeds = StandInNextPurchaseSucceeds;
            StandInNextPurchaseSucceeds = false;

            World.RunNextFrame(delegate ()
            {
                if (!succeeds)
                {
                    Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " failed: PaymentDeclined");
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }

                Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " succeeded");
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }
    }

    internal class StandInExtensionProvider : IExtensionProvider
    {
    }
}
