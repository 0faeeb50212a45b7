/*
 * Buys workers, disables sales and loads the worker store through server requests. Each request
 * runs as a coroutine returned to the caller as a wait object. A purchase result goes to
 * InternalWorkerStore.Sync. A full fetch goes to InternalWorkerStore.Create instead.
 */
namespace Garrolor.Game {
  using System;
  using System.Collections;
  using PrineFen.Foundation;
  using PrineFen.Foundation.Unity;
  
  internal class InternalWorkerStoreCommands :UnityMonoBehaviour, IGameCommands_InternalWorkerStore {
    IServerApi _serverApi;
    GameInfo _gameInfo;

    public void Initialize(GameInfo gameInfo) {
      this._serverApi = this.ResolveDependency<IServerApi>();
      this._gameInfo = gameInfo;
    }

    public IAsyncWaitHandle BuyWorkerInternalStoreItem(string itemId) {
      return UnityUtility.CreateWaitObject(this, this.StartCoroutine(this.BuyWorkerInternalStoreItemInternal(itemId)));
    }

    public IAsyncWaitHandle DisableSaleForInternalStore(string saleType) {
      return UnityUtility.CreateWaitObject(this, this.StartCoroutine(this.DisableSaleForInternalStoreInternal(saleType)));
    }

    public IAsyncWaitHandle Sync() {
      return UnityUtility.CreateWaitObject(this, this.StartCoroutine(this.SyncInternal()));
    }

    IEnumerator BuyWorkerInternalStoreItemInternal(string itemId) {
      // The item id is parsed with Convert.ToInt32, so "12" becomes 12, null becomes 0, and a
      // non-numeric string throws.
      var request = this._serverApi.BuyWorker(Convert.ToInt32(itemId));
      
      yield return request.WaitHandle;

      if (request.IsCompletedSuccessfully) {
        this._gameInfo.InternalWorkerStore.Sync(request.Result, request.Timestamp);
      }
    }

    IEnumerator DisableSaleForInternalStoreInternal(string saleType) {
      var request = this._serverApi.DisableSales(saleType);

      // Nothing is applied locally after disabling sales, and the wait handle finishes once the
      // request does.
      yield return request.WaitHandle;
    }
    
    IEnumerator SyncInternal() {
      var request = this._serverApi.GetWorkers();
      
      yield return request.WaitHandle;

      if (request.IsCompletedSuccessfully) {
        // Create is used here rather than Sync, so a full fetch builds the store from the
        // response.
        this._gameInfo.InternalWorkerStore.Create(request.Result, request.Timestamp);
      }
    }
  }
}
