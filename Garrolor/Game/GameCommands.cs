/*
 * Runs the game client's login and startup loading as coroutines and reports their progress
 * through the shared IAsyncOperation fields on this same object. A world login creates the
 * GameInfo and attaches one command component per feature to the GameObject. LoadGameData must
 * follow that login: it syncs rules, the first map area, sockets and periodic server polling.
 * While GameInfo exists, Update advances it each frame and sends view-area changes to the server
 * at a limited rate. Reset and OnDestroy undo this setup, stopping timed operations before the
 * components are destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    internal class GameCommands : UnityServiceManager, IAsyncOperation<LoginInfo>, IGameCommands
    {
        #region Construction

        private IServerApi          _serverApi;
        private IConsole            _console;
        private IAppTools           _appTools;
        private IThreadManager      _threadManager;
        private IUserSettings       _userSettings;

        /// <summary>
        /// Resolves the services every later method uses, after the base class has done its own
        /// initialization, so nothing here may run before initialization.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _console        = ResolveDependency <IConsole>();
            _appTools       = ResolveDependency<IAppTools>();
            _threadManager  = ResolveDependency<IThreadManager>();
            _serverApi      = ResolveDependency<IServerApi>();
            _userSettings   = ResolveDependency<IUserSettings>();
        }

        #endregion

        #region Loading

        /// <summary>
        /// _loginInfo is the Result of the latest login; _gameInfo is the shared game state that
        /// every command component receives and that Update advances.
        /// </summary>
        private LoginInfo               _loginInfo;
        private GameInfo                _gameInfo;

        private TileCommands            _tileCommands;
        private RealmCommands           _realmCommands;
        private UnitCommands            _unitCommands;
        private MessageCommands         _messagesCommands;
        private ProfileCommands         _profileCommands;
        private DiplomacyCommands       _diplomacyCommands;
        private BattleResultCommands    _battleResultCommands;
        private MarketCommands          _marketCommands;
        private ContactsCommands        _contactsCommands;
        private DebugCommands           _debugCommands;
        private ServerEventHandlers     _eventHandlers;
        private GamePathfinder          _pathFinder;
        private BoostCommands           _boostCommands;
        private DailyQuestsCommands     _dailyQuests;
        private InternalWorkerStoreCommands  _internalWorkerStore;
        private TutorialCommands        _tutorialCommands;

        #endregion

        #region IAsyncOperation

        /// <summary>
        /// All three Begin methods and their coroutines share these four fields, so only one login
        /// or load can be reported at a time; starting another replaces the reported operation.
        /// </summary>
        private Coroutine                       _loadCoroutine;
        private AsyncOperationStatusId          _loadStatus = AsyncOperationStatusId.None;
        private String                          _loadStatusText = String.Empty;
        private float                           _loadProgress = 0.0f;

        public LoginInfo Result
        {
            get { return _loginInfo; }
        }

        public object WaitHandle
        {
            get { return _loadCoroutine; }
        }

        /// <summary>
        /// None and Running both count as not completed; only Success or Error end the operation.
        /// </summary>
        public bool IsCompleted
        {
            get { return _loadStatus == AsyncOperationStatusId.Success || _loadStatus == AsyncOperationStatusId.Error; }
        }

        public bool IsCompletedSuccessfully
        {
            get { return _loadStatus == AsyncOperationStatusId.Success; }
        }

        public float Progress
        {
            get { return _loadProgress; }
        }

        public AsyncOperationStatusId Status
        {
            get { return _loadStatus; }
        }

        public string StatusText
        {
            get { return _loadStatusText; }
        }

        /// <summary>
        /// Returns this object itself as the handle, so callers read the running coroutine's state
        /// through the properties above.
        /// </summary>
        private IAsyncOperation<LoginInfo> BeginLogin(ServerId serverId, bool useDefaultServer)
        {
            _loadCoroutine = StartCoroutine(LoginCoroutine(serverId, useDefaultServer));
            return this;
        }

        private IAsyncOperation<LoginInfo> BeginLoginWorld(string deviceId, string worldUrl, int[] heroBankId = null)
        {
            _loadCoroutine = StartCoroutine(LoginWorldCoroutine(deviceId, worldUrl, heroBankId));
            return this;
        }

		/// <summary>
		/// Uses the same status fields as the login methods, so call it only after a world login
		/// has finished.
		/// </summary>
		private IAsyncOperation BeginLoadGameData(IEnumerator additionalTasks)
		{
            _loadCoroutine = StartCoroutine(LoadCoroutine(additionalTasks));
            return this;
		}

        /// <summary>
        /// Reports progress 0.5 while the request is pending and 1.0 on success; on failure
        /// _loginInfo stays null and StatusText holds the server's reason.
        /// </summary>
        private IEnumerator LoginCoroutine(ServerId serverId, bool useDefaultServer)
        {
            _loadStatus = AsyncOperationStatusId.Running;
            _loadStatusText = string.Empty;
            _loadProgress = 0.5f;
            _loginInfo = null;

            IServerRequest<LoginInfo> loginRequest;
            // Login() passes 0 together with useDefaultServer = true, so the serverId argument is
            // ignored on that path.
            if (useDefaultServer)
            {
                _console.Log(this, "Login to default server...");
                loginRequest = _serverApi.Login();
            }
            else
            {
                _console.Log(this, "Login to {0}...", serverId);
                loginRequest = _serverApi.Login(serverId);
            }
            yield return loginRequest.WaitHandle;

            if (loginRequest.IsCompletedSuccessfully)
            {
                _loginInfo = loginRequest.Result;
                // A request that succeeds but has no User is still treated as an error, and
                // _loginInfo is cleared so Result never holds half-read data.
                if (_loginInfo.User != null)
                {
                    // Copies the logged-in user into the global player state, using the request's
                    // timestamp.
                    GameInfo.SyncGlobalPlayer(_loginInfo.User, loginRequest.Timestamp);
                    _loadProgress = 1.0f;
                    _loadStatus = AsyncOperationStatusId.Success;
                }
                else
                {
                    _loadStatus = AsyncOperationStatusId.Error;
                    _loadStatusText = "Invalid player information (serialization error?).";
                    _loginInfo = null;
                }
            }
            else
            {
                _loadStatus = AsyncOperationStatusId.Error;
                _loadStatusText = loginRequest.StatusText;
            }

            _loadCoroutine = null;
        }

        /// <summary>
        /// The login request always sends a fresh, empty ResourceArray; the hero bank ids are
        /// passed to the server as given, null included.
        /// </summary>
        private IEnumerator LoginWorldCoroutine(string deviceId, string worldUrl, int[] heroBanckIds)
        {
            _loadStatus = AsyncOperationStatusId.Running;
            _loadStatusText = string.Empty;
            _loadProgress = 0.5f;
            _loginInfo = null;

            IServerRequest<LoginInfo> loginRequest = _serverApi.LoginWorld(deviceId, worldUrl, new ResourceArray(), heroBanckIds);
            
            yield return loginRequest.WaitHandle;

            if (loginRequest.IsCompletedSuccessfully)
            {
                _loginInfo = loginRequest.Result;
                // Only in this branch is the world fetched, the GameInfo built and the components
                // created; LoadGameData later depends on the _gameInfo made here.
                if (_loginInfo.User.Notifications == null)
                {
                    IServerRequest<WorldInfo> worldInfoRequest = _serverApi.GetWorldInfo();
                    yield return worldInfoRequest.WaitHandle;
                    if (worldInfoRequest.IsCompletedSuccessfully)
                    {
                        WorldInfo worldInfo = worldInfoRequest.Result;
                        _gameInfo = new GameInfo(_loginInfo.User, worldInfo, loginRequest.Timestamp);;
                    }
                    else
                    {
                        _loadStatus = AsyncOperationStatusId.Error;
                        _loadStatusText = worldInfoRequest.StatusText;
                        // Stops before the components exist, so a failed world fetch leaves
                        // nothing to release.
                        yield break;
                    }
                    InitComponents(_gameInfo);
                }

                // Result is set again from the login request whether or not the world branch ran.
                _loginInfo = loginRequest.Result;
                _loadProgress = 1.0f;
                _loadStatus = AsyncOperationStatusId.Success;
            }
            else
            {
                _loadStatus = AsyncOperationStatusId.Error;
                _loadStatusText = loginRequest.StatusText;
            }

            _loadCoroutine = null;
        }

        /// <summary>
        /// Moves progress through 0.75, 0.8, 0.9, 0.98 and finally 1.0. Each server step must
        /// succeed before the next one starts, because later steps read what earlier ones stored in
        /// _gameInfo.
        /// </summary>
        private IEnumerator LoadCoroutine(IEnumerator additionalTasks)
        {
            _loadStatus = AsyncOperationStatusId.Running;
            _loadStatusText = string.Empty;
            // A player id of 0 or less means the world login did not give a usable player, so
            // loading stops at once with an error.
            if (_gameInfo.Player.Id > 0)
            {
                //load this resources inside resource manager first
				_loadProgress = 0.75f;
                if (additionalTasks != null)
                {
                    _console.Log(this, "Initialize GameResources..");
                    // Yielding the caller's enumerator runs it as a nested coroutine, so the
                    // caller's resource tasks finish before the rules are requested.
                    yield return additionalTasks;
                }

                _console.Log(this, "Initialize GameRules..");
                IServerRequest<GameRulesData> gameRulesRequest = _serverApi.GetGameRules();
                yield return gameRulesRequest.WaitHandle;

                _loadProgress = 0.8f;
                if (!gameRulesRequest.IsCompletedSuccessfully)
                {
                    ReportLoadError(gameRulesRequest.StatusText);
                    yield break;
                }

                // Rules are synced before the map request, so map data is read with current rules
                // in place.
                _gameInfo.Rules.Sync(gameRulesRequest.Result);

                _console.Log(this, "Initialize TileMap & UnitManager..");
                // The first view area is built from the capital position with sizes 20 and 20 and
                // is sent as the initial view rect.
                TileIdRect rect = new TileIdRect(_gameInfo.Player.Realm.CapitalPosition, 20, 20);
                IServerRequest<SyncData> tileRequest = _serverApi.SetViewRect(rect);
                yield return tileRequest.WaitHandle;

                _loadProgress = 0.9f;
                if (tileRequest.IsCompletedSuccessfully)
                {
                    _gameInfo.Sync(tileRequest.Result, tileRequest.Timestamp);
                    // _viewRect is stored only when the server accepted it. Later SetViewRect
                    // calls compare against it, and SyncOperation uses it to fill empty view
                    // rects.
                    _viewRect = rect;
                }
                else
                {
                    ReportLoadError(tileRequest.StatusText);
                    yield break;
                }

                _console.Log(this, "Initialize sockets..");
                // Socket setup runs before timed operations are registered, and the load waits for
                // it to finish.
                yield return _serverApi.InitializeSocketConnections();

                _console.Log(this, "Initialize timed operations..");
                yield return RegisterTimedOperations();

                _loadProgress = 0.98f;

                _console.Log(this, "Initialize daily quests..");
                // Daily quests and internal store items are synced one after another, and each
                // finishes before the load is marked successful.
                yield return _dailyQuests.Sync().WaitHandle;

                _console.Log(this, "Initialize internal store worker items..");
                yield return _internalWorkerStore.Sync().WaitHandle;

                _loadStatus = AsyncOperationStatusId.Success;
                _loadStatusText = "Complete";
                _loadProgress = 1.0f;
                _loadCoroutine = null;
                _console.Log(this, "Initialization complete");
            }
            else
            {
                ReportLoadError("UseInfo is not initialized");
            }
        }

        /// <summary>
        /// Every load failure path ends here: the error is logged, exposed as StatusText and the
        /// coroutine handle is cleared, so IsCompleted turns true.
        /// </summary>
        private void ReportLoadError(string errorDesc)
        {
            _console.LogError(this, errorDesc);
            _loadStatus = AsyncOperationStatusId.Error;
            _loadStatusText = errorDesc;
            _loadCoroutine = null;
        }

        #endregion

        #region TimedOperations

        /// <summary>
        /// Fetches realm statistics. The result is applied only when the request succeeded and the
        /// world has not finished, and true is always returned to the timed operation runner.
        /// </summary>
        class StatsOperation : ITimedOperationDelegate
        {
            private readonly IServerApi  _serverApi;
            private readonly GameInfo    _gameInfo;

            public StatsOperation(IServerApi serverApi, GameInfo gameInfo)
            {
                _serverApi = serverApi;
                _gameInfo = gameInfo;
            }

            public object OnOperationStarted(float timeSinceLastExecution)
            {
                return _serverApi.GetRealmStatistics();
            }

            public bool OnOperationCompleted(object asyncWaithandle)
            {
                // The handle passed in is the request that OnOperationStarted returned, cast back
                // to its typed form.
                IServerRequest<RealmStatisticsData> request = asyncWaithandle as IServerRequest<RealmStatisticsData>;
                if (request.IsCompletedSuccessfully && !_gameInfo.World.IsFinished)
                {
                    _gameInfo.RealmStats.Sync(request.Result);
                }

                return true;
            }
        }

        /// <summary>
        /// Periodic general sync. It holds the GameCommands instance only to read the current view
        /// rect when the server reply omits one.
        /// </summary>
        class SyncOperation : ITimedOperationDelegate
        {
            private readonly IServerApi  _serverApi;
            private readonly GameInfo    _gameInfo;
            private readonly GameCommands _gameCommands;

            public SyncOperation(IServerApi serverApi, GameInfo gameInfo, GameCommands gc)
            {
                _gameCommands = gc;
                _serverApi = serverApi;
                _gameInfo = gameInfo;   
            }

            public object OnOperationStarted(float timeSinceLastExecution)
            {
                return _serverApi.Sync();
            }

            public bool OnOperationCompleted(object asyncWaithandle)
            {

                IServerRequest<SyncData> request = asyncWaithandle as IServerRequest<SyncData>;
                if (request.IsCompletedSuccessfully && !_gameInfo.World.IsFinished)
                {
                    SyncData data = request.Result;
                    // An empty view rect in the reply is replaced with the client's current
                    // _viewRect before the data is applied, so GameInfo.Sync always gets a view
                    // area. For example, after the player has scrolled, the stored rect is the
                    // aligned one set by SetViewRect.
                    if (data.ViewRect.IsEmpty)
                    {
                        data.ViewRect = _gameCommands._viewRect;
                    }
                    _gameInfo.Sync(request.Result, request.Timestamp);
                }
                return true;
            }
        }

        /// <summary>
        /// Handles of the two registered periodic operations; Reset, OnDestroy and the game-end
        /// handlers dispose them and set them to null, and Sync checks for null first.
        /// </summary>
        private ITimedOperation _realmStatsUpdateOp;
        private ITimedOperation _syncUpdateOp;
        /// <summary>
        /// Gathers the stats operation and the timed operations of the contacts, diplomacy, battle
        /// result and message components, and registers sync and stats with the thread manager.
        /// Then it runs each gathered operation once, in order, so their data exists before loading
        /// is marked complete.
        /// </summary>
        private IEnumerator RegisterTimedOperations()
        {
            List<ITimedOperationDelegate> operations = new List<ITimedOperationDelegate>();
            StatsOperation so = new StatsOperation(_serverApi, _gameInfo);
            operations.Add(so);
            // These components must exist before this call, so InitComponents has to have run
            // during the world login.
            operations.AddRange(_contactsCommands.RegisterTimedOperations());
            operations.AddRange(_diplomacyCommands.RegisterTimedOperations());
            operations.AddRange(_battleResultCommands.RegisterTimedOperations());
            operations.AddRange(_messagesCommands.RegisterTimedOperations());

            // The same StatsOperation instance is both registered and run once below, so the first
            // stats fetch does not wait for the runner. The sync operation is not run here,
            // because LoadCoroutine already applied the view-rect sync data.
            _syncUpdateOp = _threadManager.TimedOperations.Add(30, 10, 
                                                                new SyncOperation(_serverApi, _gameInfo, this));
            _realmStatsUpdateOp = _threadManager.TimedOperations.Add(60, 0, so);

            foreach (ITimedOperationDelegate operation in operations)
            {
                // Each operation is started with 0 as its time since last execution; the bool
                // returned on completion is ignored here.
                IAsyncOperation asyncHandle = operation.OnOperationStarted(0) as IAsyncOperation;
                yield return asyncHandle.WaitHandle;
                operation.OnOperationCompleted(asyncHandle);
            }
        }

        /// <summary>
        /// Null-conditional calls let this run before components exist or after they are released.
        /// It is reached from Reset, OnDestroy, world end and player game over, so it may run more
        /// than once.
        /// </summary>
        private void UnregisterTimedOperations()
        {
            _contactsCommands?.UnregisterTimedOperations();
            _diplomacyCommands?.UnregisterTimedOperations();
            _messagesCommands?.UnregisterTimedOperations();
            _battleResultCommands?.UnregisterTimedOperations();

            // Each handle is disposed only once, because it is set to null afterwards.
            if (_realmStatsUpdateOp != null)
            {
                _realmStatsUpdateOp.Dispose();
                _realmStatsUpdateOp = null;
            }
            if (_syncUpdateOp != null)
            {
                _syncUpdateOp.Dispose();
                _syncUpdateOp = null;
            }
        }
        #endregion

        #region IGameCommands

        public IGameCommands_Tiles Tiles
        {
            get { return _tileCommands; }
        }

        public IGameCommands_Realm Realm
        {
            get { return _realmCommands; }
        }

        public IGameCommands_Units Units
        {
            get { return _unitCommands; }
        }

        public IGameCommands_Messages Messages
        {
            get { return _messagesCommands; }
        }

        public IGameCommands_Debug Debug
        {
            get { return _debugCommands; }
        }

        public IGameCommands_Contacts Contacts
        {
            get { return _contactsCommands; }
        }

        public IGameCommands_Profile Profile
        {
            get { return _profileCommands; }
        }

        public IGameCommands_Diplomacy Diplomacy
        {
            get { return _diplomacyCommands; }
        }

        public IGameCommands_BattleResult BattleResult
        {
            get { return _battleResultCommands; }
        }

        public IGameCommands_Market Market
        {
            get { return _marketCommands; }
        }

        public IGamePathfinder Pathfinder
        {
            get { return _pathFinder; }
        }

        public IGameCommands_Boost Boost
        {
            get { return _boostCommands; }
        }

        public IGameCommands_DailyQuests DailyQuests
        {
            get { return _dailyQuests; }
        }

        public IGameCommands_InternalWorkerStore InternalWorkerStore
        {
            get { return _internalWorkerStore; }
        }

        public IGameCommands_Tutorial Tutorial
        {
            get { return _tutorialCommands; }
        }

        public IServerEvents ServerEvents
        {
            get { return _eventHandlers; }
        }

        /// <summary>
        /// Default-server login; the 0 server id is never used on this path.
        /// </summary>
        public IAsyncOperation<LoginInfo> Login()
        {
            return BeginLogin(0, true);
        }

        public IAsyncOperation<LoginInfo> Login(ServerId serverId)
        {
            return BeginLogin(serverId, false);
        }

        /// <summary>
        /// Sends a null hero bank array through the optional parameter.
        /// </summary>
        public IAsyncOperation<LoginInfo> LoginWorld(string deviceId, string worldUrl)
        {
            return BeginLoginWorld(deviceId, worldUrl);
        }

        public IAsyncOperation<LoginInfo> LoginWorld(string deviceId, string worldUrl, int[] heroBanckIds)
        {
            return BeginLoginWorld(deviceId, worldUrl, heroBanckIds);
        }

		public IAsyncOperation LoadGameData(IEnumerator additionalTasks)
		{
			return BeginLoadGameData(additionalTasks);
		}

        /// <summary>
        /// Does nothing when no world is loaded. Timed operations stop before the components are
        /// destroyed, because unregistering calls into those components. ReleaseComponents runs
        /// while _gameInfo is still set, so it can unsubscribe from its events before the game info
        /// is disposed.
        /// </summary>
        public void Reset()
        {
            if (_gameInfo != null)
            {
				UnregisterTimedOperations();
                ReleaseComponents();

                // The resource manager is resolved here rather than in OnInitialize, and its pool
                // is cleared before disconnecting.
                ResolveDependency<IUnityResourceManager>().ClearResourcePool();

                _serverApi.Disconnect();
                _gameInfo.Dispose();
                _gameInfo = null;

                // Forces collection of generations 0, 1 and 2 after the game state is released.
                for (int i = 0; i < 3; ++i)
                {
                    GC.Collect(i, GCCollectionMode.Forced);
                }
            }
        }

        #region View Rect

        /// <summary>
        /// _viewRectTimestamp starts at float.MinValue, so the first pending update is sent at
        /// once. _viewRectNeedsUpdate marks a change not yet sent to the server.
        /// </summary>
        private TileIdRect          _viewRect;
        private float               _viewRectTimestamp = float.MinValue;
        private bool                _viewRectNeedsUpdate;


        public TileIdRect ViewRect
        {
            get { return _viewRect; }
        }

        /// <summary>
        /// Requests within the current rect change nothing. Otherwise the rect is stored aligned to
        /// 10 and marked dirty, and UpdateViewRect sends it later, so several changes between sends
        /// become one request with the latest rect.
        /// </summary>
        public void SetViewRect(TileIdRect rect)
        {
            if (!_viewRect.Contains(rect))
            {
                _viewRect = rect.Aligned(10);
                _viewRectNeedsUpdate = true;
            }
        }

        /// <summary>
        /// Starts both periodic operations now instead of waiting for their schedule. It is also
        /// the handler for TaskManager.ObjectSuspended, so a suspended task triggers an immediate
        /// sync; before the operations are registered it does nothing.
        /// </summary>
        public void Sync()
        {
            if( _realmStatsUpdateOp != null )
            {
                _realmStatsUpdateOp.Run();
            }
            if( _syncUpdateOp != null )
            {
                _syncUpdateOp.Run();
            }
        }

        #endregion

        #endregion

        #region IService/IUnityBehaviour implementation

        public override String Name
        {
            get { return "GameCommands"; }
        }

        /// <summary>
        /// Runs each frame only while a world is loaded; GameInfo advances by the frame time before
        /// any pending view update is sent.
        /// </summary>
        private void Update()
        {
            if (_gameInfo != null)
            {
                _gameInfo.Update(Time.deltaTime);
                UpdateViewRect();
            }
        }

        /// <summary>
        /// Same teardown as Reset, but without disconnecting, clearing resources or disposing
        /// GameInfo; both calls handle components that were never created.
        /// </summary>
        private void OnDestroy()
        {
			UnregisterTimedOperations();
            ReleaseComponents();
        }

        #endregion

        #region Utility

        /// <summary>
        /// Every component is added to this GameObject and given the same GameInfo. The event
        /// subscriptions at the end use _gameInfo, which the world login sets to the same object
        /// just before this call.
        /// </summary>
        private void InitComponents(GameInfo gameInfo)
        {
            _tileCommands = gameObject.AddComponent<TileCommands>();
            _tileCommands.Initialize(gameInfo);

            _unitCommands = gameObject.AddComponent<UnitCommands>();
            _unitCommands.Initialize(gameInfo);

            _realmCommands = gameObject.AddComponent<RealmCommands>();
            _realmCommands.Initialize(gameInfo);

            _messagesCommands = gameObject.AddComponent<MessageCommands>();
            _messagesCommands.Initialize(gameInfo);

            _debugCommands = gameObject.AddComponent<DebugCommands>();
            _debugCommands.Initialize(gameInfo);

            _contactsCommands = gameObject.AddComponent<ContactsCommands>();
            _contactsCommands.Initialize(gameInfo);

            _profileCommands = gameObject.AddComponent<ProfileCommands>();
            _profileCommands.Initialize(gameInfo);

            _diplomacyCommands = gameObject.AddComponent<DiplomacyCommands>();
            _diplomacyCommands.Initialize(gameInfo);

            _battleResultCommands = gameObject.AddComponent<BattleResultCommands>();
            _battleResultCommands.Initialize(gameInfo);

            _eventHandlers = gameObject.AddComponent<ServerEventHandlers>();
            _eventHandlers.Initialize(gameInfo);

            _pathFinder = gameObject.AddComponent<GamePathfinder>();
            _pathFinder.Initialize(gameInfo);

            _marketCommands = gameObject.AddComponent<MarketCommands>();
            _marketCommands.Initialize(gameInfo);

            _boostCommands = gameObject.AddComponent<BoostCommands>();
            _boostCommands.Initialize(gameInfo);

            _dailyQuests = gameObject.AddComponent<DailyQuestsCommands>();
            _dailyQuests.Initialize(gameInfo);

            _internalWorkerStore = gameObject.AddComponent<InternalWorkerStoreCommands>();
            _internalWorkerStore.Initialize(gameInfo);

            _tutorialCommands = gameObject.AddComponent<TutorialCommands>();
            _tutorialCommands.Initialize(gameInfo);

            // ReleaseComponents removes these handlers, so Sync and OnUserChanged are not called
            // after teardown.
            _gameInfo.TaskManager.ObjectSuspended += Sync;
            _gameInfo.Users.ObjectChanged += OnUserChanged;

            _eventHandlers.WorldFinishedReceived += OnWorldFinishedReceived;
        }

        /// <summary>
        /// Unsubscribes from GameInfo events first, then destroys each existing component and
        /// clears its field, so a second call does nothing. Unity's Destroy takes effect at the end
        /// of the frame.
        /// </summary>
        private void ReleaseComponents()
        {
            if( _gameInfo != null )
            {
                _gameInfo.TaskManager.ObjectSuspended -= Sync;
                _gameInfo.Users.ObjectChanged -= OnUserChanged;
            }

            if( _tileCommands != null )
            {
                Destroy(_tileCommands);
                _tileCommands = null;
            }

            if (_realmCommands != null)
            {
                Destroy(_realmCommands);
                _realmCommands = null;
            }

            if (_unitCommands != null)
            {
                Destroy(_unitCommands);
                _unitCommands = null;
            }

            if (_messagesCommands != null)
            {
				Destroy(_messagesCommands);
                _messagesCommands = null;
            }

            if (_debugCommands != null)
            {
                Destroy(_debugCommands);
                _debugCommands = null;
            }

            if (_contactsCommands != null)
            {
				Destroy(_contactsCommands);
                _contactsCommands = null;
            }

            if (_diplomacyCommands != null)
            {
                Destroy(_diplomacyCommands);
                _diplomacyCommands = null;
            }

            if (_battleResultCommands != null)
            {
                Destroy(_battleResultCommands);
                _battleResultCommands = null;
            }

            if (_profileCommands != null)
            {
				Destroy(_profileCommands);
                _profileCommands = null;
            }

            if (_eventHandlers != null)
            {
                // The world-finished handler is removed before the handler component is destroyed.
                _eventHandlers.WorldFinishedReceived -= OnWorldFinishedReceived;
                Destroy(_eventHandlers);
                _eventHandlers = null;
            }

            if (_pathFinder != null)
            {
                Destroy(_pathFinder);
                _pathFinder = null;
            }

            if (_marketCommands != null)
            {
                Destroy(_marketCommands);
                _marketCommands = null;
            }

            if (_boostCommands != null)
            {
                Destroy(_boostCommands);
                _boostCommands = null;
            }

            if (_dailyQuests != null)
            {
				Destroy(_dailyQuests);
                _dailyQuests = null;
            }

            if (_internalWorkerStore != null)
            {
                Destroy(_internalWorkerStore);
                _internalWorkerStore = null;
            }

            if (_tutorialCommands != null)
            {
                Destroy(_tutorialCommands);
                _tutorialCommands = null;
            }
        }

        /// <summary>
        /// Sends at most one view update every 5 seconds of real time. For example, a send at t=100
        /// followed by a scroll at t=102 waits until the first frame after t=105, and then sends
        /// the latest rect.
        /// </summary>
        private void UpdateViewRect()
        {
            float time = Time.realtimeSinceStartup;
            if (_viewRectNeedsUpdate && time - _viewRectTimestamp > 5f)
            {
                StartCoroutine(SetViewRectInternal(_viewRect));
                _viewRectTimestamp = time;
                _viewRectNeedsUpdate = false;
            }
        }

        /// <summary>
        /// A successful reply is applied like any other sync. The periodic sync is reset whether or
        /// not the request succeeded.
        /// </summary>
        private IEnumerator SetViewRectInternal(TileIdRect rect)
        {
            IServerRequest<SyncData> request = _serverApi.SetViewRect(rect);
            yield return request.WaitHandle;

            if (request.IsCompletedSuccessfully)
            {
                _gameInfo.Sync(request.Result, request.Timestamp);
            }

            if( _syncUpdateOp != null )
            {
                _syncUpdateOp.Reset();
            }
        }

        #endregion

        /// <summary>
        /// Stops all polling when the server reports the world has finished; the stats and sync
        /// delegates also skip applying data once the world is finished.
        /// </summary>
        private void OnWorldFinishedReceived(object sender, WorldFinishedEventArgs e)
        {
			UnregisterTimedOperations();
        }

        private void OnUserChanged(object sender, RemoteObjectEventArgs<IUserInfo> e)
        {
            IUserInfo user = e.Object;
            // Only the local player's change to GameOver stops polling; other users' changes are
            // ignored.
            if( user.IsPlayer && user.State == UserStateId.GameOver)
            {
                UnregisterTimedOperations();
            }
        }
    }
}
