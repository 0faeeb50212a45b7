/*
 * Keeps the user list of contacts, and their chat online statuses, in step with the server. A
 * timed operation fetches contacts and syncs them into gameInfo.Users. On success it calls back
 * into this component, which starts a coroutine to fetch and apply online statuses. Initialize
 * must run before RegisterTimedOperations. Sync runs the operation early while it is registered,
 * and UnregisterTimedOperations, also called on destroy, disposes it.
 */
namespace Garrolor.Game {
  using System.Collections;
  using PrineFen.Foundation;
  using PrineFen.Foundation.Unity;

  internal class ContactsCommands : UnityMonoBehaviour, IGameCommands_Contacts, ITimedOperationsHolder {
    IServerApi _serverApi;
    IAppTools _appTools;
    IThreadManager _threadManager;
    GameInfo _gameInfo;
    ITimedOperation _syncOp;
    
    public void Initialize(GameInfo gameInfo) {
      this._serverApi = this.ResolveDependency<IServerApi>();
      this._appTools = this.ResolveDependency<IAppTools>();
      this._threadManager = this.ResolveDependency<IThreadManager>();
      this._gameInfo = gameInfo;
    }

    public ITimedOperationDelegate[] RegisterTimedOperations() {
      // The operation receives this component so that it can start the status coroutine through
      // UpdateChatOnlineStatus.
      var op = new SyncOperation(this, this._serverApi, this._gameInfo);
      this._syncOp = this._threadManager.TimedOperations.Add(480, 20, op);
      return new ITimedOperationDelegate[] { op };
    }

    public void UnregisterTimedOperations() {
      if (this._syncOp != null) {
        this._syncOp.Dispose();
        this._syncOp = null;
      }
    }

    void OnDestroy() {
      this.UnregisterTimedOperations();
    }

    public void Sync() {
      if (this._syncOp != null) {
        this._syncOp.Run();
      }
    }

    public void UpdateChatOnlineStatus()
    {
      this.StartCoroutine(this.GetOnlineChatStatueRequest());
    }

    IEnumerator GetOnlineChatStatueRequest()
    {
      var request = this._serverApi.GetChatOnlineStatus();

      yield return request.WaitHandle;

      if (request.IsCompletedSuccessfully)
      {
        // Statuses are applied with the request timestamp only on success, so on failure the old
        // statuses stay.
        this._gameInfo.Users.UpdateChatOnlineStatuses(request.Result.Objects, request.Timestamp);
      }
    }

    class SyncOperation : ITimedOperationDelegate {
      readonly IServerApi _serverApi;
      readonly GameInfo _gameInfo;
      readonly IGameCommands_Contacts _contactCommands;

      public SyncOperation(IGameCommands_Contacts contactCommands, IServerApi serverApi, GameInfo gameInfo) {
        this._serverApi = serverApi;
        this._gameInfo = gameInfo;
        this._contactCommands = contactCommands;
      }

      public object OnOperationStarted(float timeSinceLastExecution) {
        return this._serverApi.GetContacts();
      }

      public bool OnOperationCompleted(object asyncWaithandle) {
        var request = asyncWaithandle as IServerRequest<ServerApiData.DataArray<UserInfoData>>;
        if (request.IsCompletedSuccessfully) {
          if (request.Result.Objects != null) {
            this._gameInfo.Users.Sync(request.Result.Objects,
              request.Timestamp);
          }
          // The status refresh follows any successful contacts request, even one whose Objects is
          // null.
          this._contactCommands.UpdateChatOnlineStatus();
        }
        // True is returned whether or not the request succeeded.
        return true;
      }
    }
  }
}
