/*
 * Store purchase contract: initialize it with store info, load the products, then Purchase by
 * product id. Events report initiation, success, failed validation and failure, and
 * HasUncompletedPurchases flags pending purchases that ProcessUncompletedPurchases handles through
 * a wait handle.
 */
using System;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public interface IPurchaseManager
    {
        event EventHandler<DataEventArgs<string>> PurchaseInitiated;
        event EventHandler<PurchaseEventArgs> PurchaseSuccess;
        event EventHandler<PurchaseEventArgs> PurchaseValidationFailed;
        event EventHandler<PurchaseEventArgs> PurchaseFailed;

        bool IsInitialized { get; }
        bool HasUncompletedPurchases { get; }

        void Initialize(IStoreInfo store);
        IAsyncOperation Purchase(string productId);
        IAsyncOperation LoadStoreProducts();
        IAsyncWaitHandle ProcessUncompletedPurchases();
    }
}
