using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Wellador;

namespace ChefWars
{
    /// <summary>
    /// Sells the gem packs through Unity IAP. Each VirtualGood is registered as a consumable
    /// product whose id is its store record id (the name lower-cased). One purchase runs at a time;
    /// its callbacks get the store's answer, and a failure reports the PurchaseFailureReason name
    /// (e.g. "UserCancelled", "PaymentDeclined"). Granting the pack is left to the caller.
    /// </summary>
    public class IAPManager : MonoBehaviour, IStoreListener
    {
        private IStoreController _storeController;

        private UnityAction<string, Product> _toCallOnPurchaseSucceeded;
        private UnityAction<string> _toCallOnPurchaseFailed;

        void Start()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (VirtualGood virtualGood in MiscUtils.ConvertEnumToArray<VirtualGood>())
            {
                builder.AddProduct(GetProductId(virtualGood), ProductType.Consumable);
            }

            DebugOverlay.Log("IAPManager: Initializing the store.", true, 2);
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// The store's product for the pack, with its localized price; null until the store has
        /// initialized or when the store does not know the product.
        /// </summary>
        public Product GetProduct(VirtualGood virtualGood)
        {
            if (_storeController == null)
            {
                return null;
            }

            return _storeController.products.WithID(GetProductId(virtualGood));
        }

        /// <summary>
        /// Starts buying the pack. toCallOnSuccess gets the product id and the product once the
        /// store has taken the payment; toCallOnFailure gets the reason otherwise, at once when the
        /// store is not ready, the product is unknown or another purchase is still open.
        /// </summary>
        public void PurchaseProduct(VirtualGood virtualGood, UnityAction<string, Product> toCallOnSuccess, UnityAction<string> toCallOnFailure)
        {
            if (_storeController == null)
            {
                DebugOverlay.LogError("IAPManager: The store is not initialized.");
                toCallOnFailure(PurchaseFailureReason.PurchasingUnavailable.ToString());
                return;
            }

            Product product = GetProduct(virtualGood);
            if (product == null || !product.availableToPurchase)
            {
                DebugOverlay.LogError("IAPManager: " + GetProductId(virtualGood) + " cannot be purchased.");
                toCallOnFailure(PurchaseFailureReason.ProductUnavailable.ToString());
                return;
            }

            if (_toCallOnPurchaseSucceeded != null || _toCallOnPurchaseFailed != null)
            {
                DebugOverlay.LogError("IAPManager: Another purchase is still open.");
                toCallOnFailure(PurchaseFailureReason.ExistingPurchasePending.ToString());
                return;
            }

            _toCallOnPurchaseSucceeded = toCallOnSuccess;
            _toCallOnPurchaseFailed = toCallOnFailure;

            DebugOverlay.Log("IAPManager: Purchasing " + product.definition.id, true, 1);
            _storeController.InitiatePurchase(product);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _storeController = controller;
            DebugOverlay.Log("IAPManager: The store is initialized.", true, 2);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            DebugOverlay.LogError("IAPManager: The store could not be initialized: " + error);
        }

        /// <summary>
        /// A payment the game did not ask for in this session (e.g. one finished after a crash)
        /// has no callback to grant it; it is logged and completed.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Product product = e.purchasedProduct;
            UnityAction<string, Product> toCallOnSuccess = _toCallOnPurchaseSucceeded;
            ClearPurchaseCallbacks();

            DebugOverlay.Log("IAPManager: Purchased " + product.definition.id, true, 1);
            if (toCallOnSuccess == null)
            {
                DebugOverlay.LogError("IAPManager: No purchase was waiting for " + product.definition.id);
                return PurchaseProcessingResult.Complete;
            }

            toCallOnSuccess(product.definition.id, product);
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            UnityAction<string> toCallOnFailure = _toCallOnPurchaseFailed;
            ClearPurchaseCallbacks();

            DebugOverlay.Log("IAPManager: Purchase failed: " + failureReason, true, 1);
            if (toCallOnFailure != null)
            {
                toCallOnFailure(failureReason.ToString());
            }
        }

        private void ClearPurchaseCallbacks()
        {
            _toCallOnPurchaseSucceeded = null;
            _toCallOnPurchaseFailed = null;
        }

        private static string GetProductId(VirtualGood virtualGood)
        {
            return virtualGood.ToString().ToLower();
        }
    }
}
