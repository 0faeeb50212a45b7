/*
 * Keeps the locally held battle results in step with the server. A timed operation fetches results
 * periodically and merges them into the notification manager, while deletions go to the server
 * first and are applied locally only once the request succeeds. Initialize must run before
 * RegisterTimedOperations, because the sync operation captures the server API and game info
 * resolved there. Sync forces an immediate run of the registered operation and does nothing before
 * registration or after unregistration.
 */
namespace Garrolor.Game {
  using System;
  using System.Collections;
  using PrineFen.Foundation;
  using PrineFen.Foundation.Unity;

  internal class BattleResultCommands : UnityMonoBehaviour, IGameCommands_BattleResult, ITimedOperationsHolder {
    IServerApi _serverApi;
    IThreadManager _threadManager;
    GameInfo _gameInfo;
    NotificationManager _notificationManager;
    ITimedOperation _syncOp;
    
    public void Initialize(GameInfo gameInfo) {
      this._serverApi = this.ResolveDependency<IServerApi>();
      this._threadManager = this.ResolveDependency<IThreadManager>();
      this._gameInfo = gameInfo;
      this._notificationManager = this._gameInfo.NotificationManager;
    }

    public ITimedOperationDelegate[] RegisterTimedOperations() {
      var op = new SyncOperation(this._serverApi, this._gameInfo);
      // The returned handle is kept so that Sync can trigger the operation on demand and
      // UnregisterTimedOperations can dispose it.
      this._syncOp = this._threadManager.TimedOperations.Add(540, 30, op);
      return new ITimedOperationDelegate[] { op };
    }

    public void UnregisterTimedOperations() {
      if (this._syncOp != null) {
        this._syncOp.Dispose();
        this._syncOp = null;
      }
    }

    /// <summary>
    /// Unity calls this when the component is destroyed, so the registered operation is released
    /// along with it.
    /// </summary>
    void OnDestroy() {
      this.UnregisterTimedOperations();
    }

    public void DeleteBattleResult(IBattleResultInfo offer) {
      if (offer == null) {
        throw new ArgumentException("offer");
      }
      DeleteBattleResults(new int[] {offer.Id});
    }

    public void DeleteBattleResults(int[] ids) {
      if (ids == null) {
        throw new ArgumentException("ids");
      }
      // An empty list returns early without sending any server request.
      if (ids.Length == 0) {
        return;
      }

      StartCoroutine(this.DeleteBattleResultInternal(ids));
    }

    public void Sync() {
      if (this._syncOp != null) {
        this._syncOp.Run();
      }
    }

    IEnumerator DeleteBattleResultInternal(int[] ids) {
      var request = this._serverApi.RemoveBattleResults(ids);
      yield return request.WaitHandle;
      // If the request fails, the results stay in the local list and this code does not retry.
      if (request.IsCompletedSuccessfully) {
        this._notificationManager.BattleResults.Remove(ids);
      }
    }
    
    class SyncOperation : ITimedOperationDelegate {
      readonly IServerApi _serverApi;
      readonly GameInfo _gameInfo;

      public SyncOperation(IServerApi serverApi, GameInfo gameInfo) {
        this._serverApi = serverApi;
        this._gameInfo = gameInfo;
      }

      public object OnOperationStarted(float timeSinceLastExecution) {
        return this._serverApi.GetBattleResults();
      }

      public bool OnOperationCompleted(object asyncWaithandle) {
        var request = asyncWaithandle as IServerRequest<ServerApiData.DataArray<BattleResultInfoData>>;
        if (request.IsCompletedSuccessfully) {
          var data = request.Result.Objects;
          if (data != null) {
            this._gameInfo.NotificationManager.BattleResults.Sync(data, request.Timestamp);
          }
        }
        // Returns true whether or not the fetch succeeded or returned data; in those cases the
        // local list is left unchanged.
        return true;
      }
    }
  }
}
