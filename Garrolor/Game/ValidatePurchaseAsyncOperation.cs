/*
 * Bundles everything one server-side purchase check needs and runs that check as an async
 * operation. The operation sends the store, product, transaction and receipt to
 * IServerApi.ValidatePurchase, then succeeds or fails with the request, using the request's
 * StatusText as the error. When the params say the store was not initialized, it fails at once
 * with the default message and sends nothing.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public struct ValidatePurchaseParams
    {
        public readonly string ProductId;
        public readonly string TransactionId;
        public readonly string Receipt;
        public readonly StoreId StoreId;
        public readonly IServerApi ServerApi;    
        public readonly string DefaultErrorMssage;
        public readonly bool IsInitialized;

        /// <summary>
        /// Receipt is the fourth parameter even though it is declared after StoreId.
        /// PurchaseManager passes a hash of the native receipt here.
        /// </summary>
        public ValidatePurchaseParams(string productId, string transactionId, StoreId storeId, string receipt, IServerApi serverApi, bool isInitialized, string defaultErrorMessage)
        {
            ProductId = productId;
            TransactionId = transactionId;
            Receipt = receipt;
            StoreId = storeId;
            ServerApi = serverApi;
            DefaultErrorMssage = defaultErrorMessage;
            IsInitialized = isInitialized;
        }
    }

    public sealed class ValidatePurchaseAsyncOperation : UnityAsyncOperation, IAsyncOperation<StoreResult>
    {
        private ValidatePurchaseParams _validateParams;
        private IServerRequest<StoreResult> _request;

        public ValidatePurchaseAsyncOperation(ValidatePurchaseParams validateParams) :
            base("ValidatePurchase")
        {
            _validateParams = validateParams;
        }
            
        /// <summary>
        /// Reads straight from the request. The request stays null until Execute sends it, and is
        /// never created when IsInitialized is false.
        /// </summary>
        public StoreResult Result { get { return _request.Result; } }

        protected override IEnumerator Execute()
        {
            // This is the value captured when the params were built, not the store's state now.
            if (_validateParams.IsInitialized)
            {
                _request = _validateParams.ServerApi.ValidatePurchase(_validateParams.StoreId, _validateParams.ProductId, _validateParams.TransactionId, _validateParams.Receipt);
                yield return _request.WaitHandle;
                if (_request.IsCompletedSuccessfully)
                {
                    Success();
                }
                else
                {
                    Fail(_request.StatusText);
                }
            }
            else
            {
                Fail(_validateParams.DefaultErrorMssage);
            }
        }
    }
}
