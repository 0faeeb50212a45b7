/*
 * Runs in-app purchases through Unity IAP. It loads the store's consumable products, starts a
 * purchase, checks the receipt on the device and on the game server, and then confirms the pending
 * transaction and reports the result through events. The call order is Initialize with a store,
 * then LoadStoreProducts. Unity IAP then calls OnInitialized, which fills in prices and resolves
 * the load operation. Purchase creates a PurchaseAsyncOperation, which calls InitiatePurchase and
 * waits. The store's ProcessPurchase callback then either validates the purchase straight away or
 * queues it in _uncompletedPurchases. Validation ends in FailValidation or CompleteValidation,
 * which confirm the transaction and resolve the operation.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine.Purchasing.Extension;

namespace Garrolor.Game
{
    /// <summary>
    /// Its coroutine body only yields one frame. Its result is set from outside, by OnInitialized
    /// calling Success or OnInitializeFailed calling Fail.
    /// </summary>
    public class LoadStoreProductsAsyncOperation : UnityAsyncOperation
    {
        public LoadStoreProductsAsyncOperation() : 
            base("LoadStoreProducts")
        {
        }   
        
        protected override IEnumerator Execute() 
        {
            yield return null;
        }
    }

    /// <summary>
    /// Covers one user-started purchase, from the availability check until PurchaseManager resolves
    /// it.
    /// </summary>
    public class PurchaseAsyncOperation : UnityAsyncOperation
    {
        private PurchaseManager _owner = null;
        private IStoreController _store = null;
        private string _productId = null;    
    
        public PurchaseAsyncOperation(PurchaseManager owner, IStoreController store, string productId) : 
            base("Purchase")
        {
            _owner = owner;
            _store = store;
            _productId = productId;
        }

        public string ProductId { get { return _productId; } }

        protected override IEnumerator Execute()
        {
            if (_owner.IsInitialized)
            {
                var product = _store.products.WithID(_productId);

                // WithID gives null for an id that is not in the loaded catalog. Both that case
                // and an unavailable product fail at once, without contacting the store.
                if ((product != null) && product.availableToPurchase)
                {
                    _store.InitiatePurchase(product);    
                }
                else
                {
                    Fail("purchase.product_not_available".Localized());
                    yield break;
                }

                // The store's answer reaches PurchaseManager callbacks, which call Success or Fail
                // on this operation. Until then the loop waits one frame at a time.
                while (Status == AsyncOperationStatusId.Executing)
                {
                    yield return null;
                }
            }
            else
            {
                Fail("purchase.not_initialized".Localized());
            }
        }
    }

    /// <summary>
    /// Each constructor matches one outcome: success with an amount, a validation error with a
    /// text, or a store failure with a reason code.
    /// </summary>
    public class PurchaseEventArgs: EventArgs
    {
        public PurchaseEventArgs(string storeName, Product product, long amount, bool sandbox)
        {
            StoreName = storeName;
            ProductInfo = product;
            TotalAmount = amount;
            IsSandbox = sandbox;
        }    

        public PurchaseEventArgs(string storeName, Product product, string error, bool sandbox)
        {
            StoreName = storeName;
            ProductInfo = product;            
            Error = error;
            FailReason = PurchaseFailureReason.Unknown;
            IsSandbox = sandbox;
        }

        /// <summary>
        /// Error is set to the enum name, so IsSuccess is false. IsSandbox keeps its default of
        /// false.
        /// </summary>
        public PurchaseEventArgs(string storeName, Product product, PurchaseFailureReason errorId)
        {
            StoreName = storeName;
            ProductInfo = product;
            FailReason = errorId;
            Error = errorId.ToString();
        }
    
        /// <summary>
        /// Success is decided only by Error being empty. The amount constructor never sets Error,
        /// so it always counts as success.
        /// </summary>
        public bool IsSuccess { get { return string.IsNullOrEmpty(Error); } }
    
        public string StoreName { get; private set; }
        public Product ProductInfo { get; private set; }
        public long TotalAmount { get; private set; }
        public string Error { get; private set; }
        public bool IsSandbox { get; private set; }
        public PurchaseFailureReason FailReason { get; private set; }

        /// <summary>
        /// Produces text such as "store=GooglePlay.sandbox, product=&lt;store id&gt;
        /// (&lt;price&gt;), transaction=&lt;id&gt;", or ", error=&lt;Error&gt;" on failure.
        /// ProductInfo must not be null, because its definition and metadata are read.
        /// </summary>
        public override string ToString()
        {
            var info = new StringBuilder(128);

            info.Append("store=");
            if (string.IsNullOrEmpty(StoreName))
            {
                info.Append("Unknown");
            }
            else
            {
                info.Append(StoreName);
            }

            if (IsSandbox)
            {
                info.Append(".sandbox");
            }

            info.Append(", product=");
            if (string.IsNullOrEmpty(ProductInfo.definition.storeSpecificId))
            {
                info.Append("?");
            }
            else
            {
                info.Append(ProductInfo.definition.storeSpecificId);
            }

            if (!string.IsNullOrEmpty(ProductInfo.metadata.localizedPriceString))
            {
                info.Append(" (");
                info.Append(ProductInfo.metadata.localizedPriceString);    
                info.Append(")");
            }

            if (IsSuccess)
            {
                info.Append(", transaction=");
                if (!string.IsNullOrEmpty(ProductInfo.transactionID))
                {
                    info.Append(ProductInfo.transactionID);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(Error))
                {
                    info.Append(", error=Unknown");
                }
                else
                {
                    info.Append(", error=");
                    info.Append(Error);
                }
            }

            return info.ToString();
        }
    }

    public class PurchaseManager : UnityServiceManager, IPurchaseManager, IStoreListener
    {
        [Serializable]
        private struct AmazonPayloadData
        {
            public string receiptId;
            public string userId;
            public bool isSandbox;
        }

        /// <summary>
        /// The field names match the keys of Unity's receipt JSON so that JsonUtility can fill
        /// them. Only Payload, the store's own receipt, is read.
        /// </summary>
        [Serializable]
        private struct UnityReceiptData
        {
            public string Store;
            public string Payload;
        }

        private IServerApi _serverApi = null;
        private ICryptographicService _cryptoService = null;
        private LoadStoreProductsAsyncOperation _loadProductsOp = null;
        /// <summary>
        /// Non-null only while a user-started purchase is running. ProcessPurchase uses it to tell
        /// that purchase apart from a redelivered one, and Purchase refuses to start another while
        /// it is set.
        /// </summary>
        private PurchaseAsyncOperation _purchaseOp = null;    
    
        private IStoreController _storeController = null;
        private IStoreInfo _store = null;
        private StoreId _storeId;
        /// <summary>
        /// Keyed by transaction id. It holds purchases the store delivered that have not been
        /// confirmed: ones that arrived with no purchase running, and ones whose server check could
        /// not reach the server. An entry is removed only by CompleteValidation.
        /// </summary>
        private Dictionary<string, UnityEngine.Purchasing.PurchaseEventArgs> _uncompletedPurchases = new Dictionary<string, UnityEngine.Purchasing.PurchaseEventArgs>(6);

        // Took this fixed to avoid purchasing duplication (value received from IAP is duplicated, publishing side bug).
        private string _lastTransactionId = string.Empty;

        public event EventHandler<DataEventArgs<string>> PurchaseInitiated = null;
        public event EventHandler<PurchaseEventArgs> PurchaseSuccess = null;
        public event EventHandler<PurchaseEventArgs> PurchaseValidationFailed = null;
        public event EventHandler<PurchaseEventArgs> PurchaseFailed = null;

        /// <summary>
        /// True only when OnInitialized has delivered a controller and Initialize has supplied a
        /// store with at least one item.
        /// </summary>
        public bool IsInitialized
        {
            get { return (_storeController != null) && (_store != null) && (_store.Count > 0); }
        }    

        public bool HasUncompletedPurchases
        {
            get { return _uncompletedPurchases.Count > 0; }
        }

        /// <summary>
        /// Must come before LoadStoreProducts and SetPrice, both of which enumerate this store.
        /// </summary>
        public void Initialize(IStoreInfo store)
        {
            _store = store;
        }

        /// <summary>
        /// Throws ArgumentException for a null or empty id, and InvalidOperationException while
        /// another purchase operation exists. PurchaseInitiated fires only after the operation has
        /// been started.
        /// </summary>
        public IAsyncOperation Purchase(string productId)
        {
            // Held for the whole purchase. It is released by OnInitializeFailed, OnPurchaseFailed,
            // FailValidation and CompleteValidation.
            AppRoot.LockReloadOnPause(true);

            if (string.IsNullOrEmpty(productId))
            {
                throw new ArgumentException("Invalid product identifier");
            }

            if (_purchaseOp != null)
            {
                // Purchase in progress
                throw new InvalidOperationException();
            }

            _purchaseOp = new PurchaseAsyncOperation(this, _storeController, productId);
            _purchaseOp.Start(this);

            if (PurchaseInitiated != null)
            {
                PurchaseInitiated(this, new DataEventArgs<string>(productId));
            }

            return _purchaseOp;
        }

        /// <summary>
        /// Repeated calls return the same pending operation. Once OnInitialized or
        /// OnInitializeFailed clears the field, another call builds the configuration and
        /// initializes again.
        /// </summary>
        public IAsyncOperation LoadStoreProducts()
        {
            if (_loadProductsOp == null)
            {
                var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                foreach (IStoreItem item in _store)
                {
                    if (item.Tag != StoreItemTagId.ForAdvertesing)
                    {
                        // This store only handles consumables
                        builder.AddProduct(item.ProductId, ProductType.Consumable);
                    }
                }

                _loadProductsOp = new LoadStoreProductsAsyncOperation();
                _loadProductsOp.Start(this);

                // Runs after the operation has been stored and started, so that the initialization
                // callbacks can find and resolve it.
                UnityPurchasing.Initialize(this, builder);
            }

            return _loadProductsOp;
        }

        /// <summary>
        /// Runs the queued purchases through ValidatePurchase on this component and returns a
        /// handle the caller can wait on.
        /// </summary>
        public IAsyncWaitHandle ProcessUncompletedPurchases()
        {
            return UnityUtility.CreateWaitObject(this, StartCoroutine(ProcessUncompletedPurchasesInternal()));
        }    
    
        protected override void OnInitialize()
        {
            base.OnInitialize();

            _serverApi = ResolveDependency<IServerApi>();
            _cryptoService = ResolveDependency<ICryptographicService>();
            // Any platform other than iPhone is treated as Google Play when talking to the server.
            _storeId = (Application.platform == RuntimePlatform.IPhonePlayer) ? StoreId.AppStore : StoreId.GooglePlay;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Stored before SetPrice, which reads product metadata from this controller.
            _storeController = controller;
            SetPrice();    

            if (_loadProductsOp != null) 
            {
                _loadProductsOp.Success();
                _loadProductsOp = null;
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            AppTools.Console.LogWarning(this, "Initialization failed: {0}", error);

            if (_loadProductsOp != null)
            {
                _loadProductsOp.Fail(error.ToString());
                _loadProductsOp = null;
            }

            AppRoot.LockReloadOnPause(false);
        }

        /// <summary>
        /// Always answers Pending, so the store keeps each transaction open until FailValidation or
        /// CompleteValidation calls ConfirmPendingPurchase.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs args)
        {
            if (_purchaseOp != null)
            {
                // User initiated buy            
                StartCoroutine(ValidatePurchase(args));
            }
            else
            {
                // Previous buy, we have to check in server itr's valid, and process it
                AppTools.Console.Log(this, "Uncompleted purchase: product='{0}'", args.purchasedProduct.definition.storeSpecificId);
                // Dictionary.Add throws if the same transaction id is already queued.
                _uncompletedPurchases.Add(args.purchasedProduct.transactionID, args);
            }
            
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            try
            {
                AppTools.Console.LogWarning(this, "Purchase failed: product='{0}', reason='{1}'", product.definition.storeSpecificId, failureReason);

                if (_purchaseOp != null)
                {
                    _purchaseOp.Fail(failureReason.ToString());
                }

                // Fire event
                if (PurchaseFailed != null)
                {
                    PurchaseFailed(this, new PurchaseEventArgs(GetStoreName(), product, failureReason));
                }
            }
            catch (Exception ex)
            {
                AppTools.Console.LogException(ex);
            }
            finally
            {
                // In finally, so the purchase slot and the reload lock are released even if
                // logging or an event handler throws.
                _purchaseOp = null;
                AppRoot.LockReloadOnPause(false);
            }
        }

        /// <summary>
        /// Advertising items get a localized upper-case label instead of a price. Every other item
        /// takes its price and price text from the store.
        /// </summary>
        private void SetPrice()
        {
            foreach (IStoreItem item in _store)
            {
                if (item.Tag == StoreItemTagId.ForAdvertesing)
                {
                    item.PriceTag = "advertising.price_text".Localized().ToUpper();  
                }
                else
                {
                    // Every non-advertising item's ProductId must be among the loaded products.
                    // Otherwise WithID gives null and reading metadata throws.
                    ProductMetadata metadata = _storeController.products.WithID(item.ProductId).metadata;
                    item.Price = metadata.localizedPrice;
                    item.PriceTag = metadata.localizedPriceString;
                }
            }
        }
    
        /// <summary>
        /// Runs for user-started purchases and for queued ones. First the receipt is checked on the
        /// device and the transaction id is compared with the previous one. Then the server check
        /// runs, and the purchase ends in FailValidation, CompleteValidation, or back in the queue
        /// when the server cannot be reached.
        /// </summary>
        private IEnumerator ValidatePurchase(UnityEngine.Purchasing.PurchaseEventArgs args)
        {
            var productInfo = args.purchasedProduct;
            var unityReceipt = productInfo.receipt;
            var nativeReceipt = GetNativeReceipt(unityReceipt);
            var productId = productInfo.definition.storeSpecificId;
            var transactionId = productInfo.transactionID;

            var error = "purchase.validation_fail".Localized();

            bool isSandboxPurchase = false;
            bool isValidPurchase = IsValidPurchase(unityReceipt, nativeReceipt, out isSandboxPurchase);

            // Compares only with the id seen on the previous call, so only a repeat that comes
            // straight after is caught. The stored id is replaced before the outcome is known.
            bool isNotDuplicateTransactionId = _lastTransactionId != transactionId;

            _lastTransactionId = args.purchasedProduct.transactionID;

            if (!isNotDuplicateTransactionId) 
            {
                AppTools.Console.Log("Transaction id duplicated (google play side bug)");
                error = "purchase.validation_fail_transaction_duplicated".Localized();
            }

            AppTools.Console.Log("Attempt to purchase product:{0}", productId);
            AppTools.Console.Log("TranscationId:{0}", transactionId);
            AppTools.Console.Log("nativeReceipt:{0}", nativeReceipt);           

            if (isValidPurchase && isNotDuplicateTransactionId)
            {
                // The server receives this hash of the native receipt in the params' Receipt
                // field, not the receipt itself.
                var receiptHash = _cryptoService.GetPurchaseHash(nativeReceipt);

                var validateParams = new ValidatePurchaseParams(
                    productId, transactionId, _storeId, receiptHash, _serverApi,
                    IsInitialized, "purchase.not_initialized".Localized());

                var validatePurchaseOp = new ValidatePurchaseAsyncOperation(validateParams);
                validatePurchaseOp.Start(this);
                yield return validatePurchaseOp.WaitHandle;
                // A failed server call counts as a rejection only while the server is connected.
                // Offline, the purchase stays unconfirmed and is queued; the indexer overwrites an
                // existing entry instead of throwing.
                if (!validatePurchaseOp.IsCompletedSuccessfully)
                {
                    if (_serverApi.IsConnected)
                    {
                        FailValidation(productInfo, error, isSandboxPurchase);
                    }
                    else
                    {                    
                        // No connection, try later, put in the list
                        _uncompletedPurchases[transactionId] = args;
                    }
                }
                else
                {
                    var result = validatePurchaseOp.Result.Result;
                    // Only CheckFailed counts as a rejection. Any other server result completes
                    // the purchase.
                    if(result == StoreErrorId.CheckFailed)
                    {
                        FailValidation(productInfo, "purchase.validation_fail".Localized(), isSandboxPurchase);
                    }
                    else
                    {
                        CompleteValidation(productInfo, productId, isSandboxPurchase);
                    }
                }
            }
            else
            {
                // Local validation fail
                FailValidation(productInfo, error, isSandboxPurchase);
            }

            _purchaseOp = null;    
        }  
    
        private IEnumerator ProcessUncompletedPurchasesInternal()
        {
            // Copied first because ValidatePurchase can remove or overwrite entries, and changing
            // a Dictionary while enumerating it throws. Each yielded validation runs to the end
            // before the next one starts.
            var uncompletedPurchasesList = new List<UnityEngine.Purchasing.PurchaseEventArgs>(_uncompletedPurchases.Values);
            foreach (var uncompletedPurchaseData in uncompletedPurchasesList)
            {
                yield return ValidatePurchase(uncompletedPurchaseData);
            }
        }
    
        /// <summary>
        /// Pulls the store's own receipt out of Unity's JSON wrapper. Text that cannot be parsed
        /// gives an empty string.
        /// </summary>
        private static string GetNativeReceipt(string unityReceipt)
        {
            string result = string.Empty;

            try
            {
                result = JsonUtility.FromJson<UnityReceiptData>(unityReceipt).Payload;
            }
            catch
            {
                result = string.Empty;            
            }

            return result;
        }

        private bool IsValidPurchase(string unityReceipt, string nativeReceipt, out bool sandbox)
        {
            sandbox = false;
            try
            {
                if (!string.IsNullOrEmpty(nativeReceipt))
                {
                    // Checks the receipt signature with the Google Play and Apple tangle data and
                    // the app's bundle identifier. Validate throws for a receipt that fails, and
                    // the catch below logs it.
                    var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
                    var receipts = validator.Validate(unityReceipt);

                    foreach (var receipt in receipts) 
                    {
                        // A receipt without a transaction id marks the whole purchase as sandbox.
                        if (string.IsNullOrEmpty(receipt.transactionID)) 
                        {
                            sandbox = true;
                            break;
                        }
                    }    
                }
                else
                {
                    AppTools.Console.LogError("Empty receipt data!!");
                    AppTools.Console.LogError(unityReceipt);
                }
            }
            catch (Exception ex)
            {
                AppTools.Console.LogException(ex);
            }

            return true;
        }    

        /// <summary>
        /// Confirms the pending purchase even on failure, which closes the transaction in the
        /// store. The failure event is not raised when the error is the duplicate-transaction text;
        /// that is decided by comparing localized strings.
        /// </summary>
        private void FailValidation(Product productInfo, string error, bool isSandboxPurchase)
        {
            AppTools.Console.Log(this, "Purchase validation failed: product='{0}'", productInfo.definition.storeSpecificId);

            if (_purchaseOp != null)
            {
                _purchaseOp.Fail(error);
            }

            if (PurchaseValidationFailed != null && error != "purchase.validation_fail_transaction_duplicated".Localized()) 
            {
                PurchaseValidationFailed(this, new PurchaseEventArgs(GetStoreName(), productInfo, error, isSandboxPurchase));
            }

            _storeController.ConfirmPendingPurchase(productInfo);
            _purchaseOp = null;
            AppRoot.LockReloadOnPause(false);
        }

        /// <summary>
        /// The amount in the event is the store item's TotalAmount cast to long, so productId must
        /// be a key of the store.
        /// </summary>
        private void CompleteValidation(Product productInfo, string productId, bool isSandboxPurchase)
        {
            AppTools.Console.Log(this, "Purchase succeeded: product='{0}'", productId);

            if (_purchaseOp != null)
            {
                _purchaseOp.Success();
            }

            if (PurchaseSuccess != null)
            {
                PurchaseSuccess(this, new PurchaseEventArgs(GetStoreName(), productInfo, (long)_store[productId].TotalAmount, isSandboxPurchase));
            }

            _storeController.ConfirmPendingPurchase(productInfo);
            _uncompletedPurchases.Remove(productInfo.transactionID);
            _purchaseOp = null;
            AppRoot.LockReloadOnPause(false);
        }

        private string GetStoreName()
        {
            // Returns the same name whatever _storeId holds.
            return "GooglePlay";
        }
    }
}
