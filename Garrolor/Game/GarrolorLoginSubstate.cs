/*
 * Runs the login sequence as a chain of coroutines, from server login through asset download to
 * the game map or start menu. OnPush resets the view and starts Load. Load either logs straight
 * into a world URL from the push parameters or logs in, downloads the asset manifest and files,
 * loads shared resources, and hands the result to ProcessMainLogin. That step queues dialogs for
 * offline notifications, then picks the maintenance screen, the start menu or a world login.
 * Loaders write the shared _progress field, which Update feeds to the view each frame. A failure
 * sets _loadFailed so outer coroutines stop, and it shows an error whose closing restarts Load
 * through RetryLoginMain.
 */
using UnityEngine;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System.Collections;
using VoxelBusters.NativePlugins;

namespace Garrolor.Game
{
    public class GarrolorLoginSubstate : GarrolorSubstate<GarrolorLoginBehaviour>
    {
        private IGameCommands _gameCommands;
        private IGameSettings _gameSettings;
        private IServerApi _serverApi;
        private IGameResources _gameResources;
        private IGameHintService _gameHints;
        /// <summary>
        /// Set from the OnPush arguments; RetryLoginMain keeps it, so a retry takes the same path
        /// as the first attempt.
        /// </summary>
        private PushParams _pushParams;
        /// <summary>
        /// Shared progress in the 0 to 1 range, written by each loading stage within its own
        /// sub-range and read by Update.
        /// </summary>
        private float _progress = 0f;
        private StateQueueManager _stateQueueManager;
        /// <summary>
        /// World data loading operation; once set, Update takes its progress instead of _progress.
        /// </summary>
        private IAsyncOperation _worldLoginOp;
        /// <summary>
        /// Raised by any stage that has already reported an error, so the calling coroutines end
        /// without reporting it again.
        /// </summary>
        private bool _loadFailed;

        public GarrolorLoginSubstate()
            : base()
        {
        }

        protected override void OnPush(params object[] args)
        {
            // Held until OnDeactivate, so a pause cannot trigger a reload in the middle of login.
            AppRoot.LockReloadOnPause(true);

            base.OnPush(args);

            // Arguments are matched by type in order, so a later argument of the same type
            // replaces an earlier one.
            foreach (object obj in args)
            {
                if(obj is PushParams)
                {
                    _pushParams = obj as PushParams;
                }
                else if(obj is IGameResources)
                {
                    _gameResources = obj as IGameResources;
                }
            }

            SubstateBehaviour.ResetState();
            StartCoroutine(Load());
            // Created right after Load starts; Load uses it only in ProcessNotifications, which it
            // reaches after yielding on a request.
            _stateQueueManager = ContentManager.Root.AddComponent<StateQueueManager>();
            _stateQueueManager.Initialize(AppTools.StateManager.ActiveState);
        }

        protected override void OnPop()
        {
            base.OnPop();

            if (_stateQueueManager != null)
            {
                Destroy(_stateQueueManager);
                _stateQueueManager = null;
            }
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            _gameCommands = this.ResolveDependency<IGameCommands>();
            _gameSettings = this.ResolveDependency<IGameSettings>();
            _serverApi = this.ResolveDependency<IServerApi>();
            _gameHints = this.ResolveDependency<IGameHintService>();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            AppRoot.LockReloadOnPause(false);
        }

        private void Update()
        {
            var loginBehaviour = SubstateBehaviour;
            if (loginBehaviour != null)
            {
                // safety measure to check if _worldLoginOp is null
                if (_worldLoginOp != null)
                {
                    _progress = _worldLoginOp.Progress;
                }

                // The view never gets a target below 0.1.
                loginBehaviour.SetProgress(_progress < 0.1f ? 0.1f : _progress);
            }
        }

        /// <summary>
        /// Only in debug mode can a server be chosen, from the push parameters or by the
        /// no-argument overload; otherwise login always asks for default(ServerId).
        /// </summary>
        private IAsyncOperation<LoginInfo> GetLoginRequst()
        {
            if (_gameSettings.IsDebugMode)
            {
                if (_pushParams != null)
                {
                    return _gameCommands.Login(_pushParams.ServerId);
                }

                return _gameCommands.Login();
            }

            return _gameCommands.Login(default(ServerId));
        }

        /// <summary>
        /// Clears the state left by an earlier attempt, so it also serves as the restart point for
        /// RetryLoginMain.
        /// </summary>
        private IEnumerator Load()
        {
            _worldLoginOp = null;
            _loadFailed = false;
            _progress = 0.1f;

            // A server URL in the push parameters skips account login and resource download and
            // goes straight to the world.
            if (_pushParams != null && !string.IsNullOrEmpty(_pushParams.ServerUrl))
            {
                yield return LoginWorld(_pushParams.ServerUrl);
                yield break;
            }

            _gameCommands.Reset();

            var request = GetLoginRequst();
            yield return request.WaitHandle;
            if (request.IsCompletedSuccessfully)
            {
                // Assets take the 0.1 to 0.5 part of the bar; a failure has already been reported
                // there.
                yield return LoadGameResources(0.1f, 0.5f, request.Result);
                if (_loadFailed)
                {
                    yield break;
                }

                var loadResourcesOp = _gameResources.LoadAndInitSharedResources();
                yield return loadResourcesOp.WaitHandle;
                if (!loadResourcesOp.IsCompletedSuccessfully)
                {
                    ReportError(loadResourcesOp, RetryLoginMain);
                    yield break;
                }


                yield return ProcessMainLogin(request.Result);
            }
            else
            {
                // In debug mode a failed login opens server selection instead of an error box.
                if (_gameSettings.IsDebugMode)
                {
                    ShowSelectServerDialog();
                }
                else
                {
                    ReportError(request, RetryLoginMain);
                }
            }
        }

        private IEnumerator ProcessMainLogin(LoginInfo loginResult)
        {
            UserInfoData userInfo = loginResult.User;

            UserNotificationId[] offlineNotifications = userInfo.Notifications;
            string worldUrl = userInfo.RealmInfo.WorldUrl;

            bool hasOfflineNotifications = (offlineNotifications != null && offlineNotifications.Length > 0);

            var notificationController = this.ResolveDependency<PushNotificationServiceManager>();
            bool hasMaintenanceNotification = false;

            notificationController.RegistrationForPushNotification();

            var gameEvents = this.ResolveDependency<IGameEvents>();
            gameEvents.StartGame(userInfo.Id, userInfo.TestGroupId);

            if (hasOfflineNotifications == true)
            {
                // The maintenance check happens before the notifications are handled, but their
                // dialogs are still queued even when maintenance follows.
                hasMaintenanceNotification = HasMaintenanceNotification(offlineNotifications);

                yield return this.ProcessNotifications(offlineNotifications, userInfo.RealmInfo.EnemyPlayerName);
            }

            if (hasMaintenanceNotification == true)
            {
                ShowMaintenance();
            }
            else if (string.IsNullOrEmpty(worldUrl) == true)
            {
                _progress = 1f;
                yield return LoginFacebook();
                ShowStartMenu();
            }
            else
            {
                yield return LoginWorld(worldUrl);
            }

            yield break;
        }

        private IEnumerator LoginWorld(string worldUrl)
        {
            // Initial heroes come only from the push parameters and are null otherwise.
            var initialHeroes = (_pushParams != null) ? _pushParams.InitialHeroes : null;
            var request = _gameCommands.LoginWorld(DeviceInfoProvider.DeviceUniqueId, worldUrl, initialHeroes);
            yield return request.WaitHandle;
            if (request.IsCompletedSuccessfully)
            {
                // The world login response is checked for maintenance again, since it carries its
                // own notifications.
                bool hasMaintenanceNotification = HasMaintenanceNotification(request.Result.User.Notifications);

                if (hasMaintenanceNotification == true)
                {
                    ShowMaintenance();
                }
                else
                {
                    // The data stages fill the 0.5 to 0.75 part of the bar, but while this
                    // operation exists Update shows its progress instead.
                    _worldLoginOp = _gameCommands.LoadGameData(LoadGameData(0.5f, 0.75f, request.Result));
                    yield return _worldLoginOp.WaitHandle;
                    if (_loadFailed)
                    {
                        yield break;
                    }

                    if (_worldLoginOp.IsCompletedSuccessfully)
                    {
                        _progress = 1f;
                        // Waits one frame with the bar full before the state switch.
                        yield return null;
                        SetGameMapState();
                    }
                    else
                    {
                        ReportError(_worldLoginOp, RetryLoginMain);
                    }
                }
            }
            else
            {
                _progress = 1f;
                ReportError(request, RetryLoginMain);
            }
        }

        /// <summary>
        /// Each dialog is added to the state queue rather than pushed at once; notification ids
        /// with no case here, such as Maintenance, are skipped.
        /// </summary>
        private IEnumerator ProcessNotifications(UserNotificationId[] notifications, string enemyPlayerName)
        {
            for (var index = 0; index < notifications.Length; index++)
            {
                var notificationId = notifications[index];

                switch (notificationId)
                {
                    case UserNotificationId.PlayerUnderAttack:
                        {
                            // The fallback name is written back into the parameter, so later
                            // attack notices in the same list use it as well.
                            enemyPlayerName = string.IsNullOrEmpty(enemyPlayerName) ? UnityExtensions.Localized("defeat_dialog.bandits_name") : enemyPlayerName;
                            var dialogParams = new DisconnectDialogState.PushParams(DisconnectDialogButtonId.Ok, UnityExtensions.Localized("defeat_dialog.header"), enemyPlayerName, UnityExtensions.Localized("defeat_dialog.defeat_text"));
                            _stateQueueManager.AddStateCall<DisconnectDialogState>(dialogParams);
                            break;
                        }

                    case UserNotificationId.Inactive:
                        {
                            var dialogParams = new DisconnectDialogState.PushParams(DisconnectDialogButtonId.Ok, UnityExtensions.Localized("disconnect.inctivity_caption"), UnityExtensions.Localized("disconnect.reason"), UnityExtensions.Localized("disconnect.inactivity"));
                            _stateQueueManager.AddStateCall<DisconnectDialogState>(dialogParams);
                            break;
                        }

                    case UserNotificationId.WorldFinishReward:
                        {
                            var rewardsRequest = _serverApi.GetWorldFinishInfo();
                            yield return rewardsRequest.WaitHandle;

                            // If the reward request fails, no dialog is queued and the loop moves
                            // on.
                            if (rewardsRequest.IsCompletedSuccessfully)
                            {
                                var rewardsInfo = rewardsRequest.Result;
                                var dialogParams = new WorldFinishDialogState.PushParams(rewardsInfo.Player.RealmInfo.Rank, rewardsInfo.Rewards, false);
                                _stateQueueManager.AddStateCall<WorldFinishDialogState>(dialogParams);
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Returns false for a null array as well as for one without a Maintenance entry.
        /// </summary>
        private bool HasMaintenanceNotification(UserNotificationId[] notifications)
        {
            if  (notifications != null)
            {
                foreach (var notification in notifications)
                {
                    if (notification == UserNotificationId.Maintenance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void ShowSelectServerDialog()
        {
            AppTools.StateManager.PushState<SelectServerState>();
        }

        /// <summary>
        /// Each pair of a world type and its tutorial variant shares one tutorial map state; any
        /// other type gets the plain GameMapState.
        /// </summary>
        private void SetGameMapState()
        {
            var worldInfo = GameInfo.Instance.World;
            switch (worldInfo.Type)
            {
                case WorldTypeId.Campaign:
                case WorldTypeId.TutorialQuests:
                    {
                        AppTools.StateManager.SetState<GameMapStateWithTutorialMelsia>();
                        break;
                    }

                case WorldTypeId.Collaboration:
                case WorldTypeId.TutorialCooperation:
                    {
                        AppTools.StateManager.SetState<GameMapStateWithTutorialTribus>();
                        break;
                    }

                case WorldTypeId.Gvg:
                case WorldTypeId.TutorialPvp:
                    {
                        AppTools.StateManager.SetState<GameMapStateWithTutorialAnabia>();
                        break;
                    }

                default:
                    {
                        AppTools.StateManager.SetState<GameMapState>();
                        break;
                    }
            }
        }

        private void ShowStartMenu()
        {
            var tutProgr = GameInfo.GlobalPlayer.TutorialProgress;
            // A tutorial progress below 2 sends the player to the start screen; 2 or more opens
            // world selection.
            if (tutProgr < 2)
            {
                StateManager.SetState<GarrolorStartSubstate>(_gameResources);
            }
            else
            {
                StateManager.SetState<GarrolorWorldSelectionSubstate>(_gameResources);
            }
        }

        private void ShowMaintenance()
        {
            StateManager.SetState<GarrolorMaintenanceSubstate>();
        }

        private void RetryLoginMain()
        {
            // Stops every running coroutine of this substate, including the one whose error led
            // here, before Load starts over.
            StopAllCoroutines();
            SubstateBehaviour.ResetState();
            StartCoroutine(Load());
        }

        /// <summary>
        /// Downloads the remote assets listed in the manifest and maps their progress onto the
        /// given bar range; a manifest with no objects counts as a failure.
        /// </summary>
        private IEnumerator LoadGameResources(float progressStartValue, float progressEndValue, LoginInfo loginInfo)
        {
            var manifestRequest = _serverApi.LoadAssetsManifest();
            yield return manifestRequest.WaitHandle;
            if (!manifestRequest.IsCompletedSuccessfully || manifestRequest.Result.Objects.Length == 0)
            {
                _loadFailed = true;
                ReportError(manifestRequest, RetryLoginMain);
                yield break;
            }

            RemoteResourcesLoader resourcesLoader = new RemoteResourcesLoader(AppTools, _gameResources, _serverApi, manifestRequest.Result.Objects);
            resourcesLoader.Initialize();

            int partsCount = resourcesLoader.DownloadPartsCount;
            // Zero parts to download means everything is cached, so the download bar and part
            // counter stay hidden.
            bool isInCache = (partsCount == 0);

            SubstateBehaviour.SetProgress(progressStartValue, true);

            var loadOp = resourcesLoader.CreateLoadingOperation(this);
            if (!isInCache)
            {
                SubstateBehaviour.DownloadProgresEnable(true);
                SubstateBehaviour.SetDowloadingPart(1, partsCount);
            }
            while (!loadOp.IsCompleted)
            {
                // Maps the operation's progress onto the range: with the range 0.1 to 0.5 and
                // progress 0.6, the bar target is 0.34.
                _progress = Mathf.Lerp(progressStartValue, progressEndValue, loadOp.Progress);
                if (!isInCache)
                {
                    // Splits overall progress into the current part and progress within it: 4
                    // parts at 0.6 give 2.4, so part 3 of 4 at 0.4. At 1.0 the clamp keeps it at
                    // part 4 of 4 with a full bar.
                    int iteration = Mathf.Clamp((int)(loadOp.Progress * partsCount), 0, partsCount - 1);
                    float smallProgres = loadOp.Progress * partsCount - iteration;
                    SubstateBehaviour.SetDownloadProgres(smallProgres);
                    SubstateBehaviour.SetDowloadingPart(iteration + 1, partsCount);
                }

                yield return null;
            }

            // On failure the error is reported, but the download UI is still hidden and the bar
            // still set to the end of its range.
            if (!loadOp.IsCompletedSuccessfully)
            {
                _loadFailed = true;
                ReportError(loadOp.FailedItem.Operation, RetryLoginMain);
            }
            if (!isInCache)
            {
                SubstateBehaviour.ResetHint();
                SubstateBehaviour.DownloadProgresEnable(false);
            }
            _progress = progressEndValue;
        }

        private IEnumerator LoadGameData(float progressStartValue, float progressEndValue, LoginInfo loginInfo)
        {
            const int opsWithProgress = 2;

            // The range is split evenly between the two stages that report progress: 0.5 to 0.75
            // gives resources 0.5 to 0.625 and tile map 0.625 to 0.75.
            float resourcesEnd = progressStartValue + (progressEndValue - progressStartValue) / opsWithProgress;
            float mapStart = resourcesEnd;

            yield return LoadGameResources(progressStartValue, resourcesEnd);
            if (_loadFailed)
            {
                yield break;
            }
            yield return LoadTileMap(mapStart, progressEndValue, loginInfo);
            if (_loadFailed)
            {
                yield break;
            }
            // Hints, store data and the Facebook step move the bar no further, and their failures
            // do not stop the login.
            yield return LoadHints();
            yield return LoadStoreData();
            yield return LoginFacebook();
        }

        private IEnumerator LoadHints()
        {
            var worldInfo = GameInfo.Instance.World;

            switch (worldInfo.Type)
            {
                // Solo and main worlds use no hints, so the service is disposed instead of loaded.
                case WorldTypeId.Solo:
                case WorldTypeId.MainWorld:
                    {
                        _gameHints.Dispose();
                        break;
                    }

                default:
                    {
                        var loadHintsOp = _gameHints.Load();
                        yield return loadHintsOp.WaitHandle;
                        break;
                    }
            }
        }

        private IEnumerator LoadStoreData()
        {
            AppTools.Console.Log("Loading store items...");
            var storeInfo = GameInfo.Instance.Store;
            var loadOp = _serverApi.GetStoreItems();
            var purchaseManager = this.ResolveDependency<IPurchaseManager>();
            yield return loadOp.WaitHandle;

            // A failed store request is ignored; when LoadStoreProducts returns null, there is
            // nothing to wait for.
            if (loadOp.IsCompletedSuccessfully)
            {
                var data = loadOp.Result;
                storeInfo.Sync(data, loadOp.Timestamp);
                purchaseManager.Initialize(storeInfo);
                var loadStoreItemsOp = purchaseManager.LoadStoreProducts();
                if (loadStoreItemsOp != null)
                {
                    yield return loadStoreItemsOp.WaitHandle;
                }
            }
        }

        /// <summary>
        /// Runs only on mobile platforms, and only when the player has no Facebook id yet while the
        /// Facebook service is logged in.
        /// </summary>
        private IEnumerator LoginFacebook()
        {
            if (Application.isMobilePlatform == true)
            {
                var gameInfo = GameInfo.Instance;
                // Uses the world player once a world is loaded and the global player before that;
                // the registration call is picked the same way.
                var player = (gameInfo != null) ? gameInfo.Player : GameInfo.GlobalPlayer;
                var userConnectedFbId = player.FacebookId;
                var playerId = player.Id;
                var facebookService = this.ResolveDependency<FacebookController>();

                if (string.IsNullOrEmpty(userConnectedFbId) == true && facebookService.IsLogined == true)
                {
                    var fbId = facebookService.CurrentAccessToken.UserId;
                    var request = (gameInfo != null) ? _serverApi.RegisterFacebook(fbId) : _serverApi.RegisterFacebookMain(fbId);
                    yield return request.WaitHandle;

                    if (request.IsCompletedSuccessfully == true)
                    {
                        var data = request.Result;
                        // A different id in the reply means the Facebook account belongs to
                        // another player, so the whole login restarts; that also stops this
                        // coroutine.
                        if (data.Id != playerId)
                        {
                            RetryLoginMain();
                        }
                        else
                        {
                            if (gameInfo != null)
                            {
                                data.Relation = UserRelationTypeId.Self;
                                gameInfo.Users.AddOrUpdate(data, request.Timestamp);
                            }
                            else
                            {
                                GameInfo.GlobalPlayer.Sync(data, request.Timestamp);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the per-game resources after shared resources are ready, returning at once with
        /// the bar at the end of its range when they are already loaded.
        /// </summary>
        private IEnumerator LoadGameResources(float progressStartValue, float progressEndValue)
        {
            if (_gameResources.IsGameResourcesInited == true)
            {
                _progress = progressEndValue;
            }
            else
            {
                // Polls each frame until shared resources report ready, since game resources are
                // loaded after them.
                while (_gameResources.IsSharedResourcesInited == false)
                {
                    yield return null;
                }

                var loadOp = _gameResources.LoadAndInitGameResources();
                while (loadOp.IsCompleted == false)
                {
                    _progress = Mathf.Lerp(progressStartValue, progressEndValue, loadOp.Progress);
                    yield return null;
                }

                if (!loadOp.IsCompletedSuccessfully)
                {
                    _loadFailed = true;
                    ReportError(loadOp, RetryLoginMain);
                    yield break;
                }

                _progress = progressEndValue;
                yield return null;
            }
        }

        private IEnumerator LoadTileMap(float progressStartValue, float progressEndValue, LoginInfo loginInfo)
        {
            var gameInfo = GameInfo.Instance;
            var info = loginInfo.WorldMap;
            // A tile map is loaded only for solo and main worlds and only when the login gives
            // both a URL and a hash.
            bool isMapAvaliable = (info != null) &&
                                !string.IsNullOrEmpty(info.Url) &&
                                !string.IsNullOrEmpty(info.Hash) &&
                                (gameInfo.World.Type == WorldTypeId.Solo || gameInfo.World.Type == WorldTypeId.MainWorld);
            if (isMapAvaliable)
            {
                AppTools.Console.Log("Start load tile map from {0}, with hash = {1}", info.Url, info.Hash);

                var loadOp = MapFileLoader.DownloadOrGetFromCache(info.Url, info.Hash, GameInfo.Instance);
                loadOp.Start(this);

                while (loadOp.IsCompleted == false)
                {
                    _progress = Mathf.Lerp(progressStartValue, progressEndValue, loadOp.Progress);
                    yield return null;
                }

                if (loadOp.IsCompletedSuccessfully)
                {
                    var tilesData = loadOp.Result.Tiles.Values;
                    // All tiles from one download share a single timestamp.
                    long timestamp = DateTimeHelpers.UnixNow;

                    foreach (var tileData in tilesData)
                    {
                        gameInfo.Map.AddOrUpdate(tileData, timestamp);
                    }
                }
                else
                {
                    _loadFailed = true;
                    ReportError(loadOp, RetryLoginMain);
                }

                // Success and failure both finish at the end of the range.
                _progress = progressEndValue;
                yield return null;
            }
            else
            {
                _progress = progressEndValue;
            }
        }

        /// <summary>
        /// Shows the failure in a message box whose closing calls onErrorMessageShown; an outdated
        /// client instead opens the update dialog and skips the box and the callback.
        /// </summary>
        private void ReportError(IAsyncOperation request, System.Action onErrorMessageShown)
        {
            string errorMessage = request.StatusText;

            // With no status text, the generic line is logged and the box shows the empty status
            // text.
            if (string.IsNullOrEmpty(request.StatusText))
            {
                Debug.LogError("Something wrong with loading process");
            }
            else
            {
                if (errorMessage.Contains(@"error.client_outdate"))
                {
                    ShowUpdateClientWindow();
                    return;
                }

                // Outside debug mode every other error is shown as the localized no-internet
                // message; debug mode shows the raw status text.
                if (_gameSettings.IsDebugMode == false)
                {
                    errorMessage = UnityExtensions.Localized("disconnect.no_internet_connection");
                }
            }

            var popup = AppTools.MessageBox(errorMessage, UnityExtensions.Localized("login_email.login_fail_header"));
            popup.PopupClosed += (sender, args) =>
            {
                if (onErrorMessageShown != null)
                {
                    onErrorMessageShown();
                }
            };
        }

        private void ShowUpdateClientWindow()
        {
            var title = UnityExtensions.Localized("client_outdate.header");
            var messageText = UnityExtensions.Localized("client_outdate.text");
            var updateButtonText = MessageHelpers.GetLocalizedUpdateToVersionButton();
            NPBinding.UI.ShowAlertDialogWithSingleButton(title, messageText, updateButtonText, OnGoToMarketClicked);
        }

        /// <summary>
        /// Opens the store page and restarts the login, so the flow starts over if the player comes
        /// back without updating.
        /// </summary>
        private void OnGoToMarketClicked(string buttonId)
        {
            NPBinding.Utility.OpenStoreLink(NPSettings.Application.StoreIdentifier);
            RetryLoginMain();
        }

        /// <summary>
        /// Options passed to OnPush: the server id used by debug login, a world URL that skips
        /// account login, and initial heroes for world login.
        /// </summary>
        public class PushParams
        {
            public ServerId ServerId;
            public string ServerUrl;
            public int[] InitialHeroes;
        }
    }
}
