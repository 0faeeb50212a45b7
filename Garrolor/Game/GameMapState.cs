/*
 * Runs the main in-game map screen. It builds the UI, map view, map object and unit view modules,
 * registers them in the dependency container, and wires them to the game info collections and to
 * server events. Every handler added in SubscribeForEvents is removed in UnsubscribeForEvents, and
 * DestroyModules releases the modules and clears UI listeners. On each activation the screen
 * restores the saved map offset and selection, picks the HUD display mode from the player's state,
 * and raises dialogs such as defeat, daily bonus and level up. Notification events set a dirty
 * flag, and Update consumes it to recount unread notifications at most once per frame. Camera
 * moves to tiles and groups run as coroutines that wait until a map controller substate is active.
 */
namespace Garrolor.Game {
	using Common;
	using Common.ServerApiCommands;
	using PrineFen.Foundation;
	using PrineFen.Foundation.Helpers;
	using PrineFen.Foundation.Unity;
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.Assertions;
	using UnityEngine.Events;
	using Random = UnityEngine.Random;

	public class GameMapState : MapBaseState {

		/// <summary>
		/// Resolved in OnInitDependencies. It receives the game camera in CreateCameraModule and
		/// holds the after-reset flag checked before the worker purchase dialog.
		/// </summary>
		private IGameSettings _gameSettings;

		protected IGarrolorMapView _mapView;
		protected IGarrolorMapObjectManager _mapObjectsManager;
		protected IUnitMapViewManager _unitGroupViewManager;
		protected IUnitTileViewManager _unitTileViewManager;
		protected IGameUi _gameUi;
		protected GameUiBehaviour _uiBehaviour;
		/// <summary>
		/// Last player state this screen has acted on. Incoming user updates are compared against
		/// it, so each state transition triggers its dialogs once.
		/// </summary>
		protected UserStateId _currentPlayerState;
		/// <summary>
		/// Handle of the running tile-focus coroutine. While it is non-null, MoveCameraOnTile
		/// returns it instead of starting another. The routine sets it back to null when it
		/// finishes, and OnDeactivate also clears it.
		/// </summary>
		private Coroutine _moveCameraToTileRoutine;
		/// <summary>
		/// Dirty flag set by notification events and by activation. Update consumes it, so many
		/// events within one frame cause only one recount.
		/// </summary>
		private bool _needUpdateNotificationsCounter;

		public GameMapState() {
		}


		public void ShowUserProfileDialog() {
			OpenUserInfoDialog(_gameInfo.Player);
		}

		public virtual void ShowPauseMenu() {
			StateManager.PushState<SettingsState>(new SettingsState.PushParams(_gameUi.Hud, true));
		}

		public void OpenWorldMap() {
			// The current offset is stored in the shared map attributes before the world map is
			// pushed. When this screen returns, OnActivate restores the offset if the attributes
			// were marked changed.
			_mapAttributes.Offset = _mapView.Offset;
			StateManager.PushState<WorldMapState>(GameResources,
				_mapAttributes,
				_gameUi.ArmyManager);
		}

		public void OpenWorldInfoDialog() {
			StateManager.PushState<WorldInfoDialogState>(_gameInfo.World);
		}

		public void OpenWelcomeDialog() {
			// The welcome dialog is pushed only while this state is active; otherwise the call
			// does nothing.
			if (IsActive) {
				StateManager.PushState<WelcomeDialogSate>();
			}
		}

		public void OpenGlobalStorageDialog() {
			StateManager.PushState<StorageState>(_gameInfo, _gameCommands);
		}

		public void OpenDailyQuestDialog() {
			StateManager.PushState<DailyQuestDialog>(new DailyQuestDialog.PushParams(
				_gameInfo.DailyQuests,
				_gameUi.Hud.HudCounters));
		}

		public void CollectAllResources() {
			RealmStatistics realmStatistics = _gameInfo.RealmStats;
			// Remaining realm room is total capacity minus current filling; for example, 1000
			// capacity with 750 stored leaves 250.
			int realmResourcesCapasity = realmStatistics.TotalStorageCapacity - realmStatistics.StorageFilling;
			TileId[] storages = _gameInfo.RealmStats.GetAllStoragesPositions();
			IMapObjectCollection<IResourceBox> resourceBoxesView = _mapObjectsManager.ResourceBoxes;
			for (int i = 0; i < storages.Length; i++) {
				TileId storageId = storages[i];
				TileInfo storageTileInfo = _gameInfo.Map.GetValue(storageId);
				// Missing tiles, tiles without a building and Vault buildings are skipped.
				// UpdateCollectAllButton applies the same filter.
				if (storageTileInfo != null && storageTileInfo.HasBuilding &&
					storageTileInfo.Building.Type != TileBuildingId.Vault) {
					IResourceBox resourceBox = resourceBoxesView.GetView(storageId);
					ResourceArray storageResources = _gameInfo.RealmStats.GetStorage(storageId);
					// Each storage's content goes through CalculateResourcesExcess with the
					// remaining realm room, and the result is the amount the loot effects display
					// for that storage.
					ResourceArray freeCapacityForRealm = storageResources.CalculateResourcesExcess(realmResourcesCapasity);

					// An interactable resource box shows the loot frame itself. It plays the
					// collect animation only when the computed amount equals the whole storage
					// content. Without such a box, loot flies from the tile's basement pivot, or
					// from this state's own transform when the tile has no view.
					if ((resourceBox != null) && resourceBox.Interactable) {
						resourceBox.CreateLootFrame(_gameUi, freeCapacityForRealm);
						if (storageResources == freeCapacityForRealm) {
							resourceBox.PlayCollectAnimation();
						}
					} else {
						IGarrolorTileView tileView = _mapView.GetView(storageId);
						Transform effectRoot = tileView != null ? tileView.BasementPivot : transform;
						_gameUi.MapFrames.CreateLootToHud(effectRoot, GameResources, new RewardInfo { Resources = freeCapacityForRealm });
					}
				}
			}
			// One server command collects from all storages, and it is sent after every visual
			// effect has been started.
			_gameCommands.Tiles.CollectAllResources();
			_gameUi.Hud.IsCollectAllButtonLocked = false;
			OnButtonClick(ButtonClickId.CollectAllResources);
		}

		public void OpenRatinDialog() {
			StateManager.PushState<RatingDialogState>(new RatingDialogState.PushParams {
				ViewMode = RatingDialogViewModeId.RealmRating
			});
		}

		public void OpenDefeatDialog(string enemyName) {
			// A null or empty enemy name falls back to the localized bandits name.
			enemyName = string.IsNullOrEmpty(enemyName) ? UnityExtensions.Localized("defeat_dialog.bandits_name") : enemyName;
			var pushParams = new DisconnectDialogState.PushParams(
				DisconnectDialogButtonId.Menu | DisconnectDialogButtonId.Reset, UnityExtensions.Localized("defeat_dialog.header"), enemyName, UnityExtensions.Localized("defeat_dialog.defeat_text"));
			// The dialog goes through the state queue manager instead of being pushed directly,
			// the same way as the daily bonus and level-up dialogs.
			_stateQueueManager.AddStateCall<DisconnectDialogState>(pushParams);
		}

		public void OpenDailyBonusDialog() {
			IDailyBonusInfo bonusInfo = _gameInfo.Player.DailyBonus;
			_stateQueueManager.AddStateCall<DailyBonusDialog>(new DailyBonusDialog.PushParams(bonusInfo, _gameUi.Hud.HudCounters));
		}

		protected override void CreateUiModule() {
			var initData = new GameUiInitData {
				MainCamera = MainCamera,
				Player = _gameInfo.Player,
				SharedUi = _sharedUi
			};
			// The UI controller is built on the GameUiBehaviour object captured in OnAddContent,
			// so that content must already be loaded. It is registered so other modules can
			// resolve it.
			_gameUi = GameUiRoot.CreateGameUiController(_uiBehaviour.gameObject, initData);
			DependencyContainer.Register(_gameUi);
			// DestroyModules removes this listener with RemoveAllListeners.
			_gameUi.Hud.GetCollectAllResourcesButton().onClick.AddListener(CollectAllResources);
		}

		protected override void CreateMapViewModule() {
			_mapView = GameMapRoot.InitializeGameMap(ContentManager.Root, _gameInfo);
			// The object manager takes the map view, so the map view must be created first.
			// MapAttributes starts from the view's initial offset.
			_mapObjectsManager = GameMapRoot.InitializeGameMapObjectsManager(ContentManager.Root, _mapView, _gameInfo);
			_mapAttributes = new MapAttributes(_mapView.Offset);

			DependencyContainer.Register(_mapView);
			DependencyContainer.Register(_mapObjectsManager);
		}

		protected override void CreateUnitViewModule() {
			// Both unit managers take _mapView, so CreateMapViewModule must have set it before
			// this runs.
			_unitGroupViewManager = GameUnitsRoot.InitializeUnitGroupManager(ContentManager.Root, _gameInfo, _mapView);
			DependencyContainer.Register(_unitGroupViewManager);

			_unitTileViewManager = GameUnitsRoot.InitializeUnitTileManager(ContentManager.Root, _gameInfo, _mapView);
			DependencyContainer.Register(_unitTileViewManager);
		}

		protected override void CreateExtraModules() {
			base.CreateExtraModules();			
			// The map controller substate is pushed before the camera is handed to settings. The
			// audio service subscribes to the substate manager, and DestroyModules unsubscribes
			// it.
			CretaeMapController();
			CreateCameraModule();
			ResolveDependency<AudioService>().Subscribe(SubstateManager);
		}

		/// <summary>
		/// Keep this list and UnsubscribeForEvents in step; a handler added here but not removed
		/// there stays attached to the game info after this screen is torn down.
		/// </summary>
		protected override void SubscribeForEvents() {
			// Both a map sync and a realm stats sync recompute the collect-all button state.
			_gameInfo.Map.CollectionSynced += OnMapCollectionSynced;
			// Each change of the map view reports the visible tile rectangle to the server command
			// layer.
			_mapView.Changed += OnMapViewChanged;

			_gameInfo.Users.ObjectChanged += UsersAddedOrChanged;
			_gameInfo.Users.ObjectAdded += UsersAddedOrChanged;
			_gameInfo.Users.PlayerLevelChanged += OnPlayerLevelChanged;

			_gameInfo.RealmStats.Synced += OnRealmStatsSynced;
			_gameCommands.ServerEvents.WorldFinishedReceived += OnWorldFinishedReceived;
			_gameCommands.ServerEvents.DisconnectReceived += OnDisconnectReceived;

			_uiBehaviour.BuyHexaniteClicked += OnBuyHexaniteClicked;
			_uiBehaviour.BuyBuildersClicked += OnBuyBuildersClicked;

			NotificationManager notifications = _gameInfo.NotificationManager;
			TaskManager taskManager = _gameInfo.TaskManager;

			notifications.DiplomacyOffers.ObjectAdded += OnDiplomacyOfferAddedOrChanged;
			notifications.DiplomacyOffers.ObjectChanged += OnDiplomacyOfferAddedOrChanged;
			notifications.DiplomacyOffers.ObjectRemoved += OnDiplomacyOfferRemoved;

			notifications.Messages.ObjectAdded += OnMessageAdded;
			notifications.Messages.ObjectChanged += OnMessageChanged;
			// Message removals reuse OnMessageChanged, which only marks the counter dirty.
			notifications.Messages.ObjectRemoved += OnMessageChanged;

			notifications.StoppedRoutes.ObjectAdded += OnStoppedRouteAdded;

			notifications.BattleResults.ObjectAdded += OnBattleResultAdded;
			// Battle result removals only mark the counter dirty.
			notifications.BattleResults.ObjectRemoved += OnBattleResultChanged;

			taskManager.Battles.ObjectAdded += OnBattleAdded;

			taskManager.TileBuildingTasks.ObjectRemoved += OnTileBuildingTaskRemoved;
		}


		protected override void UnsubscribeForEvents() {
			_gameInfo.Map.CollectionSynced -= OnMapCollectionSynced;
			_mapView.Changed -= OnMapViewChanged;

			_gameInfo.Users.ObjectChanged -= UsersAddedOrChanged;
			_gameInfo.Users.ObjectAdded -= UsersAddedOrChanged;
			_gameInfo.Users.PlayerLevelChanged -= OnPlayerLevelChanged;

			_gameInfo.RealmStats.Synced -= OnRealmStatsSynced;
			_gameCommands.ServerEvents.WorldFinishedReceived -= OnWorldFinishedReceived;
			_gameCommands.ServerEvents.DisconnectReceived -= OnDisconnectReceived;

			_uiBehaviour.BuyHexaniteClicked -= OnBuyHexaniteClicked;
			_uiBehaviour.BuyBuildersClicked -= OnBuyBuildersClicked;

			NotificationManager notifications = _gameInfo.NotificationManager;
			TaskManager taskManager = _gameInfo.TaskManager;

			notifications.DiplomacyOffers.ObjectAdded -= OnDiplomacyOfferAddedOrChanged;
			notifications.DiplomacyOffers.ObjectChanged -= OnDiplomacyOfferAddedOrChanged;
			notifications.DiplomacyOffers.ObjectRemoved -= OnDiplomacyOfferRemoved;

			notifications.Messages.ObjectAdded -= OnMessageAdded;
			notifications.Messages.ObjectChanged -= OnMessageChanged;
			notifications.Messages.ObjectRemoved -= OnMessageChanged;

			notifications.StoppedRoutes.ObjectAdded -= OnStoppedRouteAdded;

			notifications.BattleResults.ObjectAdded -= OnBattleResultAdded;
			notifications.BattleResults.ObjectRemoved -= OnBattleResultChanged;

			taskManager.Battles.ObjectAdded -= OnBattleAdded;

			taskManager.TileBuildingTasks.ObjectRemoved -= OnTileBuildingTaskRemoved;
		}

		protected override void DestroyModules() {
			base.DestroyModules();

			_unitGroupViewManager = null;
			_unitTileViewManager = null;
			_mapView = null;
			// Before the UI reference is dropped, on-screen notifications, chat notifications and
			// all collect-button listeners are cleared.
			if (_gameUi != null) {
				_gameUi.Notifications.Clear();
				_gameUi.Chat.ClearNotifications();
				_gameUi.Hud.GetCollectAllResourcesButton().onClick.RemoveAllListeners();
				_gameUi = null;
			}

			if (_resourceScene != null) {
				Destroy(_resourceScene);
				_resourceScene = null;
			}

			// The object manager is disposed, not just dereferenced, and the null check keeps a
			// second teardown from disposing it twice.
			if (_mapObjectsManager != null) {
				_mapObjectsManager.Dispose();
				_mapObjectsManager = null;
			}

			// These two lines undo the audio subscription from CreateExtraModules and the camera
			// set in CreateCameraModule.
			ResolveDependency<AudioService>().Unsubscribe();
			_gameSettings.SetGameCamera(null);
		}

		public override void OpenStore() {
			var purchaseManager = ResolveDependency<IPurchaseManager>();
			// The real store opens only when the purchase manager is initialized; otherwise a
			// localized warning is shown instead.
			if (purchaseManager.IsInitialized) {
				StateManager.PushState<StoreState>(StoreState.StoreType.RealStore, _uiBehaviour.HexanitesPivot,
					_uiBehaviour.HudCanvas);
			} else {
				AppTools.MessageBox(UnityExtensions.Localized("purchase.store_unavailable"), UnityExtensions.Localized("purchase.store"),
					PopupMessageTypeId.WarningMessage);
			}
		}

		public void OpenInternalStore() {
			StateManager.PushState<StoreState>(StoreState.StoreType.InternalServerStore, _uiBehaviour.HexanitesPivot,
				_uiBehaviour.HudCanvas);
		}

		public override void OpenUserInfoDialog(IUserInfo userInfo) {
			// The profile state receives this state and the world name, together with the hexanite
			// pivot and HUD canvas used by the store.
			var pushParams = new UserProfileState.PushParams(userInfo, this, _gameInfo.World.Name, null, _uiBehaviour.HexanitesPivot, _uiBehaviour.HudCanvas);
			StateManager.PushState<UserProfileState>(pushParams);
		}

		#region Processing

		protected override void OnInitDependencies(){
			base.OnInitDependencies();
			_gameSettings = ResolveDependency<IGameSettings>();
		}

		protected override void OnPush(params object[] args) {
			base.OnPush(args);
			// When no GameInfo was supplied, a locally built one is used so the screen can still
			// start.
			if (_gameInfo == null) {
				AppTools.Console.Log("No GameInfo is supplied; creating dummy GameInfo");
				_gameInfo = CreateDummyGameInfo();
			}
			// Seeds the tracked state so the first user update is compared against the state at
			// push time.
			_currentPlayerState = _gameInfo.Player.State;
			
		}

		protected override void OnActivate(bool firstActivated) {
			base.OnActivate(firstActivated);
			// Runs only on re-activation, such as returning from the world map, and only if the
			// attributes were changed while the view is in Game mode. The selected tile is
			// focused, and it is selected in the controller only when no unit group is selected
			// (SelectedGroupId 0).
			if (!firstActivated && _mapAttributes.IsChanged && _mapView.DisplayMode == GameViewModeId.Game) {
				_mapView.Offset = _mapAttributes.Offset;
				if (_mapAttributes.SelectedTileId != TileId.Invalid) {
					MoveCameraOnTile(_mapAttributes.SelectedTileId);
					GameMapController mapController = SubstateManager.ActiveState as GameMapController;
					if (mapController != null && _unitGroupViewManager.SelectedGroupId == 0) {
						mapController.SelectTile(_gameInfo.Map[_mapAttributes.SelectedTileId]);
					}
				}
			}
			if (firstActivated) {
				OnFirstTimeActivate();
			}
			// The UI is first set to Hidden and then to its target mode. Normal gives Full; any
			// other state, including Protected and AttackedByBandits, gives Menu.
			_gameUi.SetDisplayMode(UiDisplayMode.Hidden);
			UiDisplayMode displayMode = (_currentPlayerState == UserStateId.Normal) ? UiDisplayMode.Full : UiDisplayMode.Menu;
			_gameUi.SetDisplayMode(displayMode);

			// A player who is already attacked when the screen activates gets the defeat dialog
			// here; later transitions are handled in UsersAddedOrChanged.
			if (_currentPlayerState == UserStateId.AttackedByBandits) {
				OpenDefeatDialog(_gameInfo.Player.Realm.EnemyPlayerName);
			}

			_mapView.UpdateView(MainCamera, true);
			_gameUi.ArmyManager.UpdateView();			
			// Clearing the change flag means the next return restores only changes made after this
			// point. The counter is forced to recount on the next Update.
			_mapAttributes.IsChanged = false;
			_needUpdateNotificationsCounter = true;
			UpdateCollectAllButton();
		}

		protected override void OnDeactivate() {
			base.OnDeactivate();
			_gameUi.SetDisplayMode(UiDisplayMode.Manage);
			// Dropping the handle lets the next MoveCameraOnTile call start a fresh routine.
			_moveCameraToTileRoutine = null;
		}

		protected override void OnAddContent(GameObject go) {
			base.OnAddContent(go);
			// Each loaded content root is checked for a GameUiBehaviour. The root that has one
			// becomes _uiBehaviour, and its button clicks are routed to OnButtonClick.
			var uiBehaviour = go.GetComponent<GameUiBehaviour>();
			if (uiBehaviour != null) {
				_uiBehaviour = uiBehaviour;
				uiBehaviour.ButtonClickEvent += OnButtonClick;
			}
		}

		protected override string[] GetSceneNames() {
			// Loads the level scene together with the two UI scenes.
			return new[] { GetLevelName(), "GameUi", "SharedUi" };
		}

		public override Coroutine MoveCameraOnTile(TileId tileId, float animationTime = 0.5f) {
			// While a move is running, calls for any other tile return the running coroutine, and
			// the new tile is not focused.
			if(_moveCameraToTileRoutine == null) {
				_moveCameraToTileRoutine = StartCoroutine(MoveCameraOnTileRoutine(tileId, animationTime));
			}
			return _moveCameraToTileRoutine;
		}

		public override Coroutine FocusOnGroup(UnitGroup group, float animationTime = 0.5f) {
			// Unlike MoveCameraOnTile, this starts a new routine on every call.
			return StartCoroutine(FocusOnGroupRoutine(group, 0.5f));
		}

		private void Update() {
			// Update does nothing until CreateUiModule has created the UI.
			if (_gameUi == null) {
				return;
			}
			IUserInfo player = _gameInfo.Player;
			// The HUD is refreshed every frame from the current player, realm statistics, world
			// timer, realm size limit and daily quests.
			Sprite userAvatar = GameResources.UserAvatars[player.AvatarId];
			IDailyQuestCollection dailyQuests = _gameInfo.DailyQuests;

			_gameUi.Hud.SetPlayerInfo(player, userAvatar);
			_gameUi.Hud.SetResourceStatistics(_gameInfo.RealmStats);
			_gameUi.Hud.SetProgressOfWorld(MessageHelpers.GetShortLocalizedTimeToEndOfWorld(_gameInfo.World));
			_gameUi.Hud.SetRealmSize(_gameInfo.RealmStats.RealmSize, _gameInfo.Rules.GetRealmSizeLimit(_gameInfo.Map));
			_gameUi.Hud.SetDailyQuestProgress(dailyQuests.ReadyToCollectCount, dailyQuests.Count);
			_gameUi.Hud.IsDailyBonusAvalibaleMarkerVisable = player.DailyBonus.IsAvaliable;
			// The notification recount runs only when the flag is set, and the flag is cleared
			// right after.
			if (_needUpdateNotificationsCounter) {
				UpdateNotificationCounter();
				_needUpdateNotificationsCounter = false;
			}
		}		

		protected virtual void CretaeMapController() {
			// The building menu predicate compares its argument with the player's id. Group
			// transitions and tile selection are always allowed. The method is virtual, so it can
			// be overridden.
			SubstateManager.PushState<GameMapController>(new GameMapController.PushParams {
				ResetCameraPosition = true,
				GameAppTools = this,
				IsBuildingMenuAvaliableForTile = id => id == _gameInfo.Player.Id,
				IsGroupTransitionToTileAllowed = position => true,
				IsTileSelectionAllowed = position => true
			});
		}		

		protected virtual void OnFirstTimeActivate() {
			// Runs once, on the first activation: pending purchases are handled first, then the
			// welcome notifications, then the daily bonus check.
			ProcessUncomletedPurchases();
			ShowWelcomeMessage();
			TryShowDailyBonus();
		}

		private void ShowWelcomeMessage() {
			string message = string.Format(UnityExtensions.Localized("notifications_state.welcome_message"), _gameInfo.Player.Name);
			string hurryUpMessage = string.Format(UnityExtensions.Localized("notifications_state.hurry_up_world_end"),
				MessageHelpers.GetLocalizedTimeToEndOfWorld(_gameInfo.World));
			_gameUi.Notifications.ShowNotification(message, NotificationScreenPositionId.Top);
			_gameUi.Notifications.ShowNotification(hurryUpMessage, NotificationScreenPositionId.Top);
		}

		private void ProcessUncomletedPurchases() {
			IPurchaseManager purchaseManager = ResolveDependency<IPurchaseManager>();
			if (purchaseManager.HasUncompletedPurchases) {
				// When the purchase manager reports uncompleted purchases, a warning is shown, and
				// closing it opens the store.
				IPopupController controller = AppTools.MessageBox("You have uncompleted purchase(s)", "Store",
					PopupMessageTypeId.WarningMessage);
				controller.PopupClosed += (sender, args) => {
					OpenStore();
				};
			}
		}

		private void TryShowDailyBonus() {
			IUserInfo player = _gameInfo.Player;
			// The daily bonus dialog opens only for a player in Normal state whose bonus is
			// available.
			if (player.State == UserStateId.Normal && player.DailyBonus.IsAvaliable) {
				OpenDailyBonusDialog();
			}
		}

		private void TryShowAdditionalWorkerBuyDialog() {
			IUserInfo player = _gameInfo.Player;
			// The flag is reset after opening, so the worker dialog appears once for each reset
			// world load.
			if (player.State == UserStateId.Normal && _gameSettings.IsWorldLoadedAfterReset) {
				OpenAdditionalWorkerBuyDialog();
				_gameSettings.IsWorldLoadedAfterReset = false;
			}
		}

		private void CreateCameraModule() {
			// Without a main camera or an IGameCamera component on it, the settings camera is left
			// unchanged.
			if (MainCamera != null) {
				IGameCamera gameCamera = MainCamera.GetComponent<IGameCamera>();
				if (gameCamera != null) {
					_gameSettings.SetGameCamera(gameCamera);
				}
			}
		}

		private IEnumerator MoveCameraOnTileRoutine(TileId tilePosition, float animationTime = 0.5f) {
			// In World display mode the top substate is popped first, to get back to a map
			// controller.
			if (_mapView.DisplayMode == GameViewModeId.World) {
				SubstateManager.PopState();
			}

			// Polls at each frame end until the active substate is a GameMapControllerBase.
			while (!(SubstateManager.ActiveState is GameMapControllerBase)) {
				yield return new WaitForEndOfFrame();
			}

			// Waits for the focus animation to finish before clearing the handle that guards
			// MoveCameraOnTile.
			yield return (SubstateManager.ActiveState as GameMapControllerBase).FocuseOnTile(tilePosition, animationTime);
			_moveCameraToTileRoutine = null;
		}

		private IEnumerator FocusOnGroupRoutine(UnitGroup unitGroup, float animationTime = 0.5f) {
			if (unitGroup != null) {
				// Runs the tile routine directly, so it skips the _moveCameraToTileRoutine check,
				// though that routine still sets the field to null when it ends.
				yield return MoveCameraOnTileRoutine(unitGroup.Position, animationTime);
			}
			if (SubstateManager.ActiveState is GameMapController) {
				GameMapController mapController = SubstateManager.ActiveState as GameMapController;
				// A null group, or a group with ReadyToMove status, clears the selection. Any
				// other group is selected one frame later, and its id is set in the view manager
				// first.
				if (unitGroup != null && unitGroup.Status != UnitStatusId.ReadyToMove) {
					yield return new WaitForEndOfFrame();
					_unitGroupViewManager.SelectedGroupId = unitGroup.Id;
					mapController.SelectGroup(unitGroup);
				} else {
					mapController.SelectGroup(null);
				}
			}
		}
		#endregion

		#region EventListeners
		private void OnMapCollectionSynced(object sender, EventArgs e) {
			UpdateCollectAllButton();
		}

		private void OnMapViewChanged(object sender, EventArgs e) {
			_gameCommands.SetViewRect(_mapView.VisibleTileRect);
		}

		private void OnRealmStatsSynced(object sender, EventArgs e) {
			UpdateCollectAllButton();
		}

		private void UsersAddedOrChanged(object sender, RemoteObjectEventArgs<IUserInfo> e) {
			IUserInfo user = e.Object;
			// Only the player's own record is handled; other users' updates are ignored.
			if (user != null && user.IsPlayer) {
				UserStateId newState = user.State;
				// The shield buff display is refreshed on every update, even when the state has
				// not changed.
				UpdatePlayerHudInfo(user);
				// Protected to Normal tries the daily bonus and the worker dialog, and Normal to
				// AttackedByBandits opens the defeat dialog. Any other change only switches the
				// HUD mode.
				if (_currentPlayerState != newState) {
					UpdateHUDVisibility(user);
					if (_currentPlayerState == UserStateId.Protected && newState == UserStateId.Normal) {
						TryShowDailyBonus();
						if(_gameSettings.IsWorldLoadedAfterReset){
							TryShowAdditionalWorkerBuyDialog();
						}
					} else if (_currentPlayerState == UserStateId.Normal && newState == UserStateId.AttackedByBandits) {
						OpenDefeatDialog(user.Realm.EnemyPlayerName);
					}
					// The new state is stored, so repeated updates carrying the same state do
					// nothing more.
					_currentPlayerState = newState;
				}
			}
		}

		protected virtual void OnPlayerLevelChanged() {
			_stateQueueManager.AddStateCall<UserLevelUpDialog>(
				new UserLevelUpDialog.PushParams(_gameInfo.Player.Level.Level)
			);
		}

		private void OnWorldFinishedReceived(object sender, WorldFinishedEventArgs eventArgs) {
			IUserInfo player = eventArgs.Player;
			RewardInfo rewardsForPlayer = eventArgs.RewardsForPlayer;
			// The world finish dialog is pushed directly, not queued, using the player's realm
			// rank and the received rewards.
			StateManager.PushState<WorldFinishDialogState>(new WorldFinishDialogState.PushParams(player.Realm.Rank,
				rewardsForPlayer, true));
		}

		protected virtual void OnDisconnectReceived(object sender, DisconnectFromServerEventArgs eventArgs) {
			var pushParams = new DisconnectDialogState.PushParams(
				DisconnectDialogButtonId.Reload,
				UnityExtensions.Localized("disconnect.title"), UnityExtensions.Localized("disconnect.reason"), UnityExtensions.Localized(eventArgs.Reason));
			StateManager.PushState<DisconnectDialogState>(pushParams);
		}

		private void OnBattleAdded(object sender, RemoteObjectEventArgs<UnitBattle> e) {
			UnitBattle battle = e.Object;
			int defenderUserId = GameHelpers.GetDefenderUserId(battle);
			int attackerUserId = GameHelpers.GetAttackerUserId(battle);
			int playerUserId = _gameInfo.Player.Id;

			// A notification is shown only for unfinished battles in which the player defends. The
			// flag passed says whether the player is also the attacker.
			if (!battle.IsFinished && defenderUserId == playerUserId) {
				var args = new BattleBeganNotificationArgs(battle.DefenderPosition, attackerUserId == playerUserId);

				_sharedUi.Notifications.ShowNotification(args, NotificationScreenPositionId.Middle);
			}
		}

		private void OnBattleResultAdded(object sender, RemoteObjectEventArgs<IBattleResultInfo> e) {
			IBattleResultInfo battleResultInfo = e.Object;
			int playerUserId = _gameInfo.Player.Id;
			int attackerUserId = battleResultInfo.AttackerUserId;
			bool isPlayerAttacker = playerUserId == attackerUserId;
			int enemyUserId = isPlayerAttacker ? battleResultInfo.DefenderUserId : battleResultInfo.AttackerUserId;
			BattleResult battleResult = battleResultInfo.Result;
			// The player wins by attacking with AttackerWins or by defending with DefenderWins.
			// For example, a defending player with status DefenderWins wins.
			bool isPlayerWin = battleResult.Status == BattleResultStatusId.AttackerWins && isPlayerAttacker ||
				battleResult.Status == BattleResultStatusId.DefenderWins && !isPlayerAttacker;


			string enemyName = battleResultInfo.AttackerUserName;
			if (isPlayerAttacker) {
				enemyName = battleResultInfo.DefenderUserName;
			}

			// An enemy id of -1 replaces the recorded name with the localized bandits name. An
			// empty name after that becomes the localized none name.
			if (enemyUserId == -1) {
				enemyName = UnityExtensions.Localized("users.bandits");
			}

			if(string.IsNullOrEmpty(enemyName)) {
				enemyName = UnityExtensions.Localized("users.none_name");
			}

			var notificationArgs = new BattleResultNotificationArgs(enemyName, isPlayerWin, battleResultInfo.Position);

			_sharedUi.Notifications.ShowNotification(notificationArgs, NotificationScreenPositionId.Middle);

			_needUpdateNotificationsCounter = true;

			// The reward loot effect runs only while this component is active and enabled and the
			// battle tile has a view.
			if (isActiveAndEnabled) {
				IGarrolorTileView tileView = _mapView.GetView(battleResultInfo.Position);
				if (tileView != null) {
					Transform effectRoot = tileView.BasementPivot;
					_gameUi.MapFrames.CreateLootToHud(effectRoot, GameResources, battleResultInfo.Result.Rewards);
				}
			}
		}

		private void OnDiplomacyOfferAddedOrChanged(object sender, RemoteObjectEventArgs<IDiplomacyOffer> e) {
			IDiplomacyOffer offer = e.Object;
			// Only offers addressed to the player show a notification and mark the counter dirty.
			// A missing displayed user falls back to the none name.
			if (GameHelpers.IsOfferToPlayer(offer)) {
				IUserInfo user = GameHelpers.GetDisplayedUserForOffer(offer);
				string enemyName = user != null ? user.Name : UnityExtensions.Localized("users.none_name");
				
				var notificationArgs = new DiplomacyOfferNotificationArgs(enemyName, offer.OfferRelation, offer.OfferStatus, offer.PreviousRelation);

				_sharedUi.Notifications.ShowNotification(notificationArgs, NotificationScreenPositionId.Middle);

				_needUpdateNotificationsCounter = true;
			}
		}

		private void OnMessageChanged(object sender, RemoteObjectEventArgs<ITextNotification> e) {
			_needUpdateNotificationsCounter = true;
		}

		protected virtual void OnMessageAdded(object sender, RemoteObjectEventArgs<ITextNotification> e) {
			ITextNotification textNotification = e.Object;

			IUserInfo senderProfile = _gameInfo.Users.GetValue(textNotification.SenderUserId);
			bool senderExists = senderProfile != null;
			// The notification text is used as a localization key, prefixed with the localized
			// path value.
			string message = $"{UnityExtensions.Localized("notifications_state.xml_path")}{textNotification.Text}";
			NotificationScreenPositionId position = NotificationScreenPositionId.Middle;
			NotificationArgs notificationArgs = null;
			if (textNotification.IsSystem) {
				// Maintenance detection checks the key before localization. System messages show
				// at the top, get their text arguments formatted in when present, and are removed
				// from the collection right away.
				var serverMaintenance = message.Contains("notifications_state.server_maintenance");
				message = UnityExtensions.Localized(message);
				position = NotificationScreenPositionId.Top;
				if (textNotification.TextArguments != null) {
					message = string.Format(message, textNotification.TextArguments);
				}
				if (serverMaintenance) {
					notificationArgs = new SystemMessageNotificationArgs(message);
				}
				else {
					notificationArgs = new NotificationArgs(message);
				}
				_gameInfo.NotificationManager.Messages.Remove(textNotification.Id);
			} else if(senderExists) {
				message = string.Format(UnityExtensions.Localized(message), senderProfile.Name);
				notificationArgs = new PositionableNotificationArgs(message, senderProfile.Realm.CapitalPosition);
			} else {
				message = string.Format(UnityExtensions.Localized(message), UnityExtensions.Localized("users.none_name"));
				notificationArgs = new NotificationArgs(message);
			}
			
			_sharedUi.Notifications.ShowNotification(notificationArgs, position);
			// Only non-system messages mark the counter dirty; a system message assigns false.
			_needUpdateNotificationsCounter = !textNotification.IsSystem;
		}

		private void OnStoppedRouteAdded(object sender, RemoteObjectEventArgs<IStoppedRouteInfo> e) {
			IStoppedRouteInfo stopInfo = e.Object;
			// The stop reason is localized, and the notification points at the obstacle position.
			string message = MessageHelpers.GetLocalizedUnitRouteStopReason(stopInfo.StopReason);
			var notificationArgs = new StoppedRouteNotificationArgs(message, stopInfo.ObstaclePosition);

			_sharedUi.Notifications.ShowNotification(notificationArgs, NotificationScreenPositionId.Middle);

			_needUpdateNotificationsCounter = true;
		}

		private void OnBattleResultChanged(object sender, RemoteObjectEventArgs<IBattleResultInfo> e) {
			_needUpdateNotificationsCounter = true;
		}

		private void OnDiplomacyOfferRemoved(object sender, RemoteObjectEventArgs<IDiplomacyOffer> e) {
			_needUpdateNotificationsCounter = true;
		}

		protected virtual void OnTileBuildingTaskRemoved(object sender, RemoteObjectEventArgs<TileBuildingConstruction> e) {
			TileBuildingConstruction building = e.Object;
			TileInfo tileInfo = _gameInfo.Map.GetValue(building.Position);
			// Only finished tasks above level 0 on a tile the player owns show an effect. The
			// rating from the rules flies to the HUD from the building's root transform, and only
			// if the tile has a view.
			if (building.Status == TaskStatusId.Finished && building.Level > 0 && tileInfo != null &&
				tileInfo.UserId == _gameInfo.Player.Id) {
				IGarrolorTileView tileView = _mapView.GetView(building.Position);
				if (tileView != null) {
					int rating = _gameInfo.Rules.GetRatingForTask(building);
					Transform effectRoot = tileView.Building.RootTransform;
					_gameUi.MapFrames.CreateLootToHud(effectRoot, GameResources, new RewardInfo{ Rating = rating});
				}
			}
		}

		private void OnBuyHexaniteClicked(object sender, EventArgs e) {
			OpenStore();
		}

		private void OnBuyBuildersClicked(object sender, EventArgs e) {
			OpenInternalStore();
		}
		#endregion

		#region Utils

		private void UpdateNotificationCounter() {
			// The count is the offers addressed to the player plus the new counts of messages,
			// battle results and stopped routes. For example, 2 offers, 3 messages, 1 result and 0
			// routes gives 6.
			int notificationCount = 0;
			foreach (IDiplomacyOffer offer in _gameInfo.NotificationManager.DiplomacyOffers) {
				if (GameHelpers.IsOfferToPlayer(offer)) {
					notificationCount++;
				}
			}

			notificationCount += _gameInfo.NotificationManager.Messages.NewCount;
			notificationCount += _gameInfo.NotificationManager.BattleResults.NewCount;
			notificationCount += _gameInfo.NotificationManager.StoppedRoutes.NewCount;

			_gameUi.Hud.SetUnreadedNotificationsCount(notificationCount);
		}

		private void UpdateCollectAllButton() {
			RealmStatistics realmStatistics = _gameInfo.RealmStats;
			TileId[] storages = realmStatistics.GetAllStoragesPositions();
			// The flag is ORed across the same storages that CollectAllResources visits, with
			// Vaults excluded. It becomes true if any storage can be collected by realm
			// statistics, has enough resources by the rules, and the object manager is enabled.
			// With no storages it stays false.
			bool buttonLocked = false;
			for (int i = 0; i < storages.Length; i++) {
				TileId storageId = storages[i];
				TileInfo storageTileInfo = _gameInfo.Map.GetValue(storageId);
				if (storageTileInfo != null && storageTileInfo.HasBuilding &&
					storageTileInfo.Building.Type != TileBuildingId.Vault) {
					ResourceArray storageResources = _gameInfo.RealmStats.GetStorage(storageId);
					buttonLocked |= realmStatistics.CanCollectResources(storageResources) &&
						_gameInfo.Rules.IsResourcesEnoughToCollectStorage(storageTileInfo.Building, storageResources)
						&& _mapObjectsManager.Enabled;
				}
			}
			_gameUi.Hud.IsCollectAllButtonLocked = buttonLocked;
		}

		private void UpdateHUDVisibility(IUserInfo user) {
			UiDisplayMode displayMode;
			// Applies the same rule as OnActivate: Normal gives Full, any other state gives Menu.
			if (_gameInfo.Player.State == UserStateId.Normal) {
				displayMode = UiDisplayMode.Full;
			}
			else {
				displayMode = UiDisplayMode.Menu;
			}
			_gameUi.SetDisplayMode(displayMode);
		}

		private void UpdatePlayerHudInfo(IUserInfo user) {
			RealmBuffInfo buff;
			// The realm protection buff looked up on the user's realm is passed to the HUD shield
			// display.
			user.Realm.TryGetBuff(RealmBuffId.RealmProtection, out buff);
			_gameUi.Hud.SetRealmShieldBuffInfo(buff);
		}

		private GameInfo CreateDummyGameInfo() {
			// Builds a fresh GameInfo and passes its player and map to the two init helpers.
			GameInfo gameInfo = new GameInfo();
			InitUserInfo(gameInfo.Player);
			BuildTestMap(gameInfo.Map);
			return gameInfo;
		}

		private void InitUserInfo(IUserInfo userInfo) {
		}

		private void BuildTestMap(TileMap map) {
		}
		#endregion
	}
}
