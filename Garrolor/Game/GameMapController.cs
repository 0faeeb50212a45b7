/*
 * Routes player input on the map to one of two kinds of selection: a unit group, handled through a
 * UnitControllerFsm, or a single tile, tracked in _selectedTileId. Taps, zooms, UI button events
 * and remote data changes all funnel into these two paths. SetSelectedTileAndDamageRange,
 * DeselectTile and SelectTileView keep the tile highlight, the tile panel and the damage-radius
 * view in step with _selectedTileId. OnPush must run first, because it builds _fsm, stores the
 * push parameters and subscribes the handlers that OnPop later removes. Zooming clears both
 * selections and pushes a GameTileController. The per-frame Update redraws unit frames and the
 * building menu for the selected tile.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Garrolor.Game.Map;

namespace Garrolor.Game
{
    public class GameMapController : GameMapControllerBase
    {
        // events
        private event Action<TileInfo> _selectTileEvent;
        /// <summary>
        /// Raised from SelectTile only for a tile that passes CanSelectTileView and has a valid
        /// position, and it fires before the tile view is selected.
        /// </summary>
        public event Action<TileInfo> SelectTileEvent
        {
            add { _selectTileEvent += value; }
            remove { _selectTileEvent -= value; }
        }

        private event Action<TileInfo> _zoominTileEvent;
        /// <summary>
        /// Raised by OnTileZoom after SwitchToTileView, including when CanSwitchToTile refused the
        /// switch and no tile screen was pushed.
        /// </summary>
        public event Action<TileInfo> ZoomInTileEvent
        {
            add { _zoominTileEvent += value; }
            remove { _zoominTileEvent -= value; }
        }

        private event Action<TileInfo> _selectResourceBoxEvent;
        /// <summary>
        /// Raised by OnResourceBoxTapped only for interactable boxes, after the collect command has
        /// been sent and the box views refreshed.
        /// </summary>
        public event Action<TileInfo> SelectResourceBoxEvent
        {
            add { _selectResourceBoxEvent += value; }
            remove { _selectResourceBoxEvent -= value; }
        }

        /// <summary>
        /// This accessor and the group accessors below attach handlers straight to _fsm, so
        /// subscribing before OnPush has created it throws. Handlers stay on the instance that
        /// existed when they were added.
        /// </summary>
        public event EventHandler<GameViewEventArgs<UnitGroup>> SelectedUnitGroupChanged
        {
            add { _fsm.SelectedUnitGroupChanged += value; }
            remove { _fsm.SelectedUnitGroupChanged -= value; }
        }

        public event Action<UnitGroup> GroupSetStateEvent
        {
            add { _fsm.SetStateEvent += value; }
            remove { _fsm.SetStateEvent -= value; }
        }

        public event Action<UnitGroup> GroupSelectTileEvent
        {
            add { _fsm.TileTappedEvent += value; }
            remove { _fsm.TileTappedEvent -= value; }
        }

        public event Action<UnitGroup> GroupSelectEvent
        {
            add { _fsm.UnitGroupTappedEvent += value; }
            remove { _fsm.UnitGroupTappedEvent -= value; }
        }

        public event Action<UnitGroup> GroupDeselectEvent
        {
            add { _fsm.DeselectEvent += value; }
            remove { _fsm.DeselectEvent -= value; }
        }

        public event Action<UnitGroup> GroupMergeEvent
        {
            add { _fsm.MergeEvent += value; }
            remove { _fsm.MergeEvent -= value; }
        }

        public event Action<UnitGroup> GroupAttackEvent
        {
            add { _fsm.AttackEvent += value; }
            remove { _fsm.AttackEvent -= value; }
        }

        public event Action<UnitGroup> GroupStopEvent
        {
            add { _fsm.StopEvent += value; }
            remove { _fsm.StopEvent -= value; }
        }

        public event Action<UnitGroup> GroupCaptureEvent
        {
            add { _fsm.CaptureEvent += value; }
            remove { _fsm.CaptureEvent -= value; }
        }

        /// <summary>
        /// Reads the current group before DeselectTile, and the tile selection is dropped in every
        /// case. Null clears the group selection. Passing the group that is already selected (same
        /// Id) does not tap it again, so a repeated call does not toggle it.
        /// </summary>
        public void SelectGroup(UnitGroup group)
        {
           UnitGroup selectedGroup =  _fsm.SelectedGroup();
           DeselectTile();
             
            if (group == null)
                _fsm.Deselect();
            else if (selectedGroup==null || selectedGroup.Id != group.Id)
                _fsm.UnitGroupTapped(group);
        }

        /// <summary>
        /// Clears the tile selection: the damage range falls back to -1, the highlight goes to
        /// TileId.Invalid and the tile panel is hidden.
        /// </summary>
        public void DeselectTile()
        {
            SetSelectedTileAndDamageRange(TileId.Invalid);
            _gameUi.TileView.Enabled = false;
            _selectedTileId = TileId.Invalid;
            _map.SelectView(_selectedTileId);
        }

        /// <summary>
        /// SelectTileView repeats the same CanSelectTileView check, and it still passes because the
        /// event handler runs in between without this method changing the selection.
        /// </summary>
        public void SelectTile(TileInfo tile)
        {         
            if (CanSelectTileView(tile))
            {               
                if (tile.Position != TileId.Invalid)
                    _selectTileEvent?.Invoke(tile);
                
                SelectTileView(tile);
            }
        }

        /// <summary>
        /// TileId.Invalid means no tile is selected; the building handlers, OnTileTap's toggle and
        /// the building menu all compare against this value.
        /// </summary>
        private TileId _selectedTileId = TileId.Invalid;
        private IGameEvents _analyticsGameEvents;

        private UnitControllerFsm _fsm;
        private GameButtonsController _buttonController;

        /// <summary>
        /// Set only when OnPush receives exactly one argument and it is of this type; the tap, zoom
        /// and menu code call its predicates without a null check.
        /// </summary>
        private PushParams _pushParams;

        /// <summary>
        /// The base handling runs first; resource boxes are then also collected. OnTileTap can
        /// reach the same collection when a tapped tile carries an interactable box.
        /// </summary>
        protected override void OnMapObjectTap(IMapObject mapObject)
        {
            base.OnMapObjectTap(mapObject);

            if (mapObject is IResourceBox)
                OnResourceBoxTapped(mapObject as IResourceBox);
        }

        /// <summary>
        /// In Conquest state only tiles passing IsGroupTransitionToTileAllowed react, and they put
        /// the FSM into realm selection. Otherwise the first match wins: an interactable resource
        /// box, then a selected group, then tapping the already selected tile to deselect it, then
        /// selecting a group or the tile. For example, with no group selected and no box, tapping
        /// the selected tile a second time clears it.
        /// </summary>
        protected override void OnTileTap(IGarrolorTileView tileView)
        {          
           UnitGroup selectedGroup =  _fsm.SelectedGroup();
            
           TileInfo tile = tileView.Model;

           // May be null when no group stands on the tile; the null is passed on to the visibility
           // checks further down.
           UnitGroup group = _gameInfo.UnitManager.Groups.SelectOne(tile.Position);

            if (_gameInfo.Player.State == UserStateId.Conquest)
            {
                if (_pushParams.IsGroupTransitionToTileAllowed(tile.Position))
                {
                    _fsm.RealmSelectionState();
                    // In Conquest the tap is forwarded only for an empty, neutral, passable tile;
                    // other allowed tiles only reset the FSM state.
                    if (group == null && tile.IsNetural && tile.IsPassable)
                        _fsm.TileTapped(tile.Position);
                }
            }
            else if (_pushParams.IsTileSelectionAllowed(tile.Position))
            {
                IResourceBox resourceBox = _mapObjectsManager.ResourceBoxes.GetView(tile.Position);

                if (resourceBox != null && resourceBox.Interactable)
                    OnResourceBoxTapped(resourceBox);
                else if(selectedGroup != null)
                    TileTapUnitSelected(selectedGroup, tile, group);
                else if (_selectedTileId == tile.Position)
                    DeselectTile();
                else
                    SelectTileItem(tile, group);
            }
        }

        protected override void OnTileZoom(IGarrolorTileView tileView)
        {
            SwitchToTileView(tileView);
            _zoominTileEvent?.Invoke(tileView.Model);
        }

        /// <summary>
        /// Resolves the analytics events, reads the push parameters, builds the state machine and
        /// button controller, then subscribes the data and UI handlers that OnPop removes in the
        /// same set.
        /// </summary>
        protected override void OnPush(object[] args)
        {
            base.OnPush(args);

            _analyticsGameEvents = this.ResolveDependency<IGameEvents>();

            if (args.Length == 1 && args[0] is PushParams)
                _pushParams = args[0] as PushParams;

            // The state machine gets the same command, map view, unit view and UI objects this
            // controller uses, so its selection and frame updates act on the shared views.
            _fsm = new UnitControllerFsm(_gameInfo, _gameCommands, _unitGroupManager, new UnitControllerData
            {
                UnitCommands = _gameCommands,
                MapViewManager = _map,
                UnitViewManager = _unitGroupManager,
                UiManager = _gameUi.UnitView,
                AppTools = _gameAppTools,
                Notifications = _gameUi.Notifications
            });

            _gameUi.MapView.Enabled = true;

            _buttonController = new GameButtonsController(_gameInfo, AppTools, _gameAppTools, _gameCommands, _gameUi.Notifications);
           
            _gameInfo.UnitManager.Groups.ObjectRemoved += OnGroupRemoved;
            _gameInfo.UnitManager.Groups.ObjectChanged += OnGroupChanged;
            _gameInfo.Users.ObjectChanged += OnUserChanged;
            _gameInfo.Map.Buildings.ObjectChanged += OnBuildingsObjectChanged;
            _gameInfo.Map.Buildings.ObjectRemoved += OnBuildingsObjectRemoved;
            _gameCommands.ServerEvents.BonusChestCollected += OnBonusChestCollected;
            _gameCommands.Units.CreateRouteStoppedByServer += OnCreateRouteStoppedByServer;
            _gameUi.UnitView.Stoped += OnStop;
            _gameUi.UnitView.GroupFrameAction += OnGroupAction;
            _gameUi.UnitView.ShowArmyManagement += OnShowArmyManagementClicked;
            _gameUi.UnitView.ShowGarrisonDialog += OnShowGarrisonDialogClicked;
            _gameUi.MapView.CapitalTileButtonClicked += OnStrongholdTileButtonClicked;
            _gameUi.MapView.AutoBattleButtonClicked += OnAutoBattleButtonClicked;
            _gameUi.MapView.CapitalChatButtonClicked += OnStrongholdChatButtonClicked;
            _gameUi.SubtileView.MenuButtonClicked += OnSubtileViewMenuButtonClicked;
        }

        /// <summary>
        /// Resets the state machine, detaches all fifteen handlers OnPush added, hides the unit and
        /// map UI and disposes the button controller. base.OnPop runs last.
        /// </summary>
        protected override void OnPop()
        {
            _fsm.Reset();
            _gameInfo.UnitManager.Groups.ObjectRemoved -= OnGroupRemoved;
            _gameInfo.UnitManager.Groups.ObjectChanged -= OnGroupChanged;
            _gameInfo.Users.ObjectChanged -= OnUserChanged;
            _gameInfo.Map.Buildings.ObjectChanged -= OnBuildingsObjectChanged;
            _gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingsObjectRemoved;
            _gameCommands.ServerEvents.BonusChestCollected -= OnBonusChestCollected;
            _gameCommands.Units.CreateRouteStoppedByServer -= OnCreateRouteStoppedByServer;
            _gameUi.UnitView.ShowGarrisonDialog -= OnShowGarrisonDialogClicked;
            _gameUi.UnitView.ShowArmyManagement -= OnShowArmyManagementClicked;
            _gameUi.UnitView.GroupFrameAction -= OnGroupAction;
            _gameUi.UnitView.Stoped -= OnStop;
            _gameUi.MapView.CapitalTileButtonClicked -= OnStrongholdTileButtonClicked;
            _gameUi.MapView.AutoBattleButtonClicked -= OnAutoBattleButtonClicked;
            _gameUi.MapView.CapitalChatButtonClicked -= OnStrongholdChatButtonClicked;
            _gameUi.SubtileView.MenuButtonClicked -= OnSubtileViewMenuButtonClicked;


            _gameUi.UnitView.Visible = false;
            _gameUi.MapView.Enabled = false;
            _buttonController.Dispose();
            _buttonController = null;
            _analyticsGameEvents = null;

            base.OnPop();
        }

        /// <summary>
        /// Puts the FSM back into realm selection whenever the screen becomes active. The tile
        /// panel stays shown if a tile is still selected or the player is in Conquest.
        /// </summary>
        protected override void OnActivate(bool firstActivated)
        {
            base.OnActivate(firstActivated);

            _fsm.RealmSelectionState();

            _gameUi.TileView.Enabled = _selectedTileId != TileId.Invalid || _gameInfo.Player.State == UserStateId.Conquest;
            _gameUi.MapView.Enabled = true;
            _unitGroupManager.Enabled = true;
            _unitTileManager.Enabled = false;
            _mapObjectsManager.MapRadiusView.Enabled = true;
        
            // Subscribed per activation and removed in OnDeactivate, so repeated activations do
            // not stack handlers.
            _gameUi.TileView.TileInfoClicked += OnTileInfoClicked;
        }
        protected override void OnDeactivate()
        {
            _gameUi.TileView.Enabled = false;
            _gameUi.MapView.Enabled = false;
            _mapObjectsManager.MapRadiusView.Enabled = false;

            base.OnDeactivate();

            _gameUi.TileView.TileInfoClicked -= OnTileInfoClicked;
        }

        /// <summary>
        /// Refreshes the unit frames and the building menu every frame, so both follow data changes
        /// without needing their own events.
        /// </summary>
        private void Update()
        {
            _fsm.UpdateUiFrames();

            UpdateBuildingMenu();
        }
        /// <summary>
        /// Clears the group and tile selection before pushing the tile screen, so neither is left
        /// active beneath it. The building-menu predicate is passed on so the tile screen uses the
        /// same ownership rule.
        /// </summary>
        private void SwitchToTileView(IGarrolorTileView tileView)
        {
            if (CanSwitchToTile(tileView.Model))
            {
                _fsm.Reset();

                SetSelectedTileAndDamageRange(TileId.Invalid);
                _selectedTileId = TileId.Invalid;
                _map.SelectView(_selectedTileId);

                StateManager.PushState<GameTileController>(tileView, _gameAppTools, new GameTileController.PushParams
                {
                    IsBuildingMenuAvaliableForTile = _pushParams.IsBuildingMenuAvaliableForTile
                });
            }
        }

        /// <summary>
        /// For an interactable box, the stored resources on its tile are checked. An empty store
        /// disposes the box. Otherwise the free space (total capacity minus filling, e.g. 1000 −
        /// 900 = 100) goes into CalculateResourcesExcess, whose result is shown in the loot frame.
        /// The collect animation plays only when that result equals the whole stored amount. The
        /// collect command is sent in both cases.
        /// </summary>
        private void OnResourceBoxTapped(IResourceBox resourceBox)
        {
            RealmStatistics realmInfo = _gameInfo.RealmStats;
            TileInfo tile = _gameInfo.Map.GetValue(resourceBox.MapPosition);

            if (resourceBox.Interactable)
            {
                ResourceArray resources = _gameInfo.RealmStats.GetStorage(tile.Position);
                if (resources.IsEmpty)
                    resourceBox.Dispose();
                else
                {
                    ResourceArray realResources = resources.CalculateResourcesExcess(realmInfo.TotalStorageCapacity - realmInfo.StorageFilling);

                    resourceBox.CreateLootFrame(_gameUi, realResources);

                    if (resources == realResources)
                        resourceBox.PlayCollectAnimation();
                }

                _gameCommands.Tiles.CollectResources(tile);

                _mapObjectsManager.ResourceBoxes.UpdateView();

                _selectResourceBoxEvent?.Invoke(tile);
            }
            else
                _gameUi.MapFrames.ShowDissapearTextFrame(resourceBox.RootTransform, "market_state.storage_warning".Localized(), UnityEngine.Color.red);
        }

        /// <summary>
        /// Updates the radius only for a damage-range building of the local player on the selected
        /// tile. Unlike SetSelectedTileAndDamageRange, this path applies the range without the
        /// level or construction check.
        /// </summary>
        private void OnBuildingsObjectChanged(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            ITileBuilding building = e.Object;
            if (building.Position == _selectedTileId && building.UserId == _gameInfo.Player.Id && _gameInfo.Rules.IsBuildingHaveDamageRange(building.Type))
            {
                int damageRadius = _gameInfo.Rules.GetBuildingDamageRange(building.Type, (int)building.Level);
                _mapObjectsManager.MapRadiusView.SetNewDamageRange(_selectedTileId, damageRadius);
            }
        }

        /// <summary>
        /// -1 is the same no-range value SetSelectedTileAndDamageRange uses when a tile has no
        /// ranged building.
        /// </summary>
        private void OnBuildingsObjectRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            ITileBuilding building = e.Object;
            if (building.Position == _selectedTileId && building.UserId == _gameInfo.Player.Id && _gameInfo.Rules.IsBuildingHaveDamageRange(building.Type))
                _mapObjectsManager.MapRadiusView.SetNewDamageRange(_selectedTileId, -1);
        }

        /// <summary>
        /// The group is looked up by the frame's id. Actions not listed here are ignored, and only
        /// ChooseTileLocation also logs an analytics screen.
        /// </summary>
        private void OnGroupAction(object sender, GroupFrameEventArgs data)
        {
            UnitGroup group = _unitGroupManager.Model.Groups[data.GroupId];
            if (data.Action == UnitGroupFrameActionId.Merge)
            {
                OnMergeClicked(group);
            }
            else if (data.Action == UnitGroupFrameActionId.Attack)
            {
                OnAttackClicked(group);
            }
            else if (data.Action == UnitGroupFrameActionId.Capture)
            {
                OnCaptureClicked(group);
            }
            else if (data.Action == UnitGroupFrameActionId.ChooseTileLocation)
            {
                OnChoosingRealmLocationClicked(group);
                _analyticsGameEvents.LogScreenToGoogleAnalytics("Build_palace_button");
            }
            else if (data.Action == UnitGroupFrameActionId.Chat)
            {
                OnChatClicked(group);
            }
        }

        private void OnMergeClicked(UnitGroup group)
        {
            _fsm.Merge(group);
        }

        private void OnAttackClicked(UnitGroup group)
        {
            // The attacker is the FSM's current selection and the target is the tapped group's
            // position; the attack runs only from the confirmation callback.
            _gameAppTools.AskForAttack(_fsm.SelectedGroup(), group.Position, () => _fsm.Attack(group));
        }

        private void OnCaptureClicked(UnitGroup group)
        {
            // Strict comparison: with a realm size of 10 and a limit of 10 the capture is refused.
            // The message formats size into {0} and limit into {1}.
            int realmSize = _gameInfo.Map.RealmSize;
            int realmSizeLimit = _gameInfo.Rules.GetRealmSizeLimit(_gameInfo.Map);

            if (realmSize < realmSizeLimit)
                _fsm.Capture();
            else
                AppTools.MessageBox(string.Format("realm_messages.realm_size_limit_message".Localized(), realmSize, realmSizeLimit), "realm_messages.realm_size_limit_caption".Localized(), PopupMessageTypeId.OneWay);
        }


        private void OnChoosingRealmLocationClicked(UnitGroup group)
        {
            // The realm-creation rule is checked before any FSM work; the actual creation runs in
            // a coroutine so the wait box can follow it.
            if (_gameInfo.Rules.CanGroupCreateRealm(_gameInfo, group))
                StartCoroutine(ChooseRealmLocation(group));
        }

        private void OnChatClicked(UnitGroup group)
        {
            if (group != null && _gameInfo.Users.ContainsKey(group.UserId))                      
                _gameUi.Chat.OpenPrivateChat(group.UserId);            
        }

        /// <summary>
        /// A null handle means there is nothing to wait for, so no wait box is opened. Otherwise a
        /// wait box stays up until the handle's wait object completes.
        /// </summary>
        private IEnumerator ChooseRealmLocation(UnitGroup group)
        {
            IAsyncWaitHandle handle = _fsm.CreateRealm();

            if (handle != null)
            {
                IPopupController waitBox = this.AppTools.WaitBox(null);
                yield return handle.WaitHandle;
                waitBox.Close();
            }
        }

        private void OnStop(object sender, EventArgs e)
        {
            _fsm.Stop();
        }

        private void OnShowArmyManagementClicked(object sender, EventArgs e)
        {
            UnitGroup group = _fsm.SelectedGroup();

            if (group != null)
                _gameAppTools.ShowArmyManagementDialog(group);
        }

        /// <summary>
        /// Uses the movement-map tile under the selected group; does nothing when no group is
        /// selected.
        /// </summary>
        private void OnShowGarrisonDialogClicked(object sender, EventArgs e)
        {
            UnitGroup group = _fsm.SelectedGroup();

            if (group != null)
            {
                TileInfo tile = _map.Model.MovementMap[group.Position];
                _gameAppTools.OpenGarrisonDialog(tile);
            }
        }

        /// <summary>
        /// The selected group is read before the FSM learns of the removal. If that group is the
        /// removed one, selection moves to the tile it stood on, and SelectTileView also deselects
        /// the FSM.
        /// </summary>
        private void OnGroupRemoved(object sender, RemoteObjectEventArgs<UnitGroup> e)
        {
            UnitGroup group = _fsm.SelectedGroup();

            if (group != null && group.Id == e.Object.Id)
                SelectTileView(_gameInfo.Map.GetValue(group.Position));

            _fsm.GroupRemoved(e.Object.Id);
        }

        private void OnGroupChanged(object sender, RemoteObjectEventArgs<UnitGroup> e)
        {
            _fsm.UpdateButtons();
        }

        private void OnUserChanged(object sender, RemoteObjectEventArgs<IUserInfo> e)
        {
            // Changes to other users are ignored; only the local player's changes refresh buttons
            // and group views.
            if (e.Object.Id == _gameInfo.Player.Id)
            {
                _fsm.UpdateButtons();
                _unitGroupManager.UpdateView();
            }
        }

        /// <summary>
        /// Chests without a map view are ignored. The camera moves to the chest only in Grid
        /// display mode.
        /// </summary>
        private void OnBonusChestCollected(object sender, BonusChestCollectedEventArgs e)
        {
            IBonusChest chest = e.BonusChest;

            IBonusChestObject chestObject = _mapObjectsManager.BonusChests.GetView(chest.Position);

            if (chestObject != null)
            {
                if ( DisplayMode == GameViewModeId.Grid)
                    _gameAppTools.MapNavigationTools.MoveCameraOnTile(chest.Position, 0.5f);

                chestObject.Collect(_gameUi.MapFrames, e.Rewards);
            }
        }

        private void OnCreateRouteStoppedByServer(object sender, DataEventArgs<TileId> e)
        {
            _gameUi.Notifications.ShowNotification("game.busy_tile".Localized(), NotificationScreenPositionId.Center);
        }

        private void OnStrongholdTileButtonClicked(int userId)
        {
            IUserInfo user = _gameInfo.Users.GetValue(userId);

            if (user != null)
                _gameAppTools.OpenStrongholdDiplomacyDialog(user);
        }

        private void OnStrongholdChatButtonClicked(int userId)
        {
            if (_gameInfo.Users.ContainsKey(userId))
                _gameUi.Chat.OpenPrivateChat(userId);
        }

        private void OnAutoBattleButtonClicked(int battleId)
        {
            UnitBattle battle = _gameInfo.TaskManager.Battles.GetValue(battleId);

            if (battle != null)
                _gameAppTools.OpenAutoBattleView(battle);
        }

        /// <summary>
        /// False for null, for the tile that is already selected, or when CanSwitchToTile refuses
        /// it. So SelectTile on the selected tile does nothing, and OnTileTap handles that case as
        /// a deselect.
        /// </summary>
        private bool CanSelectTileView(TileInfo tile)
        {
            if (tile != null)
            {
                TileId tileId = tile.Position;
                bool canSwitchTile = CanSwitchToTile(tile);
                return (tileId != _selectedTileId && canSwitchTile);
            }
            return false;
        }

        /// <summary>
        /// The tile panel is enabled only for tiles that are neither Water nor Void and have
        /// RidgeId 0. Deselecting the FSM keeps group and tile selection mutually exclusive.
        /// </summary>
        private void SelectTileView(TileInfo tile)
        {
            if (CanSelectTileView(tile))
            {
                _gameUi.TileView.Enabled = tile.Type != TileTypeId.Water && tile.Type != TileTypeId.Void && tile.RidgeId==0;
                _fsm.Deselect();

                SetSelectedTileAndDamageRange(tile.Position);
                _map.SelectView(_selectedTileId);
            }
        }

        /// <summary>
        /// Does nothing when the selected id does not resolve to a map tile. The null-conditional
        /// covers the button controller being cleared in OnPop.
        /// </summary>
        private void OnSubtileViewMenuButtonClicked(SubtileButtonId buttonId)
        {
            TileInfo tile;
            if (_gameInfo.Map.TryGetValue(_selectedTileId, out tile))
                _buttonController?.OnSubtileViewMenuButtonClicked(buttonId, tile);
        }

        /// <summary>
        /// In Conquest the selected group's position takes the place of the selected tile, so the
        /// info shown follows the group.
        /// </summary>
        private void OnTileInfoClicked(object sender, EventArgs e)
        {
            TileInfo tile;
            TileId tileId = _selectedTileId;
            if (_gameInfo.Player.State == UserStateId.Conquest)
            {
                UnitGroup group = _fsm.SelectedGroup();
                if (group != null)
                    tileId = group.Position;
            }
            if (_gameInfo.Map.TryGetValue(tileId, out tile))
                _buttonController?.OnTileInfoClicked(tile);
        }

        /// <summary>
        /// Tapping the selected group's own tile re-taps that group and selects the tile. An idle,
        /// non-empty group owned by the player switches to a visible group on the tapped tile, or
        /// else is sent toward it if transition is allowed. Any other group falls back to plain
        /// tile or group selection.
        /// </summary>
        private void TileTapUnitSelected(UnitGroup selectedGroup, TileInfo tile, UnitGroup tileGroup)
        {
            if (selectedGroup.Position == tile.Position)
            {
                _fsm.UnitGroupTapped(selectedGroup);
                SelectTile(tile);
            }
            else if (!selectedGroup.IsTaskAssigned && !selectedGroup.IsEmpty && selectedGroup.UserId == _gameInfo.Player.Id)
            {
                if (_gameInfo.Rules.IsGroupVisibleOnTile(_gameInfo, tileGroup))
                    _fsm.UnitGroupTapped(tileGroup);
                else if (_pushParams.IsGroupTransitionToTileAllowed(tile.Position))
                    _fsm.TileTapped(tile.Position);
            }
            else
                SelectTileItem(tile, tileGroup);
        }

        /// <summary>
        /// A group visible under the rules takes priority over the tile; the tile selection is
        /// cleared before the FSM selects the group.
        /// </summary>
        private void SelectTileItem(TileInfo tile, UnitGroup group)
        {
            if (_gameInfo.Rules.IsGroupVisibleOnTile(_gameInfo, group))
            {
                DeselectTile();
                _fsm.UnitGroupTapped(group);
            }
            else
                SelectTile(tile);
        }

        /// <summary>
        /// The range stays -1 unless the tile has a damage-range building owned by the local
        /// player. That building must also be above level 0 or have no construction task. For
        /// example, a level 0 building still under construction gets -1, while a level 0 building
        /// with no task gets the level 0 range.
        /// </summary>
        private void SetSelectedTileAndDamageRange(TileId id)
        {
            _selectedTileId = id;
            _map.SelectView(_selectedTileId);

            int range = -1;
            if (_selectedTileId != TileId.Invalid)
            {
                TileInfo tile = _gameInfo.Map.GetValue(id);
                ITileBuilding building = tile.Building;
                if (tile.HasBuilding && tile.UserId == _gameInfo.Player.Id && _gameInfo.Rules.IsBuildingHaveDamageRange(building.Type))
                    if (building.Level > 0 || (building.Task as TileBuildingConstruction == null))
                        range = _gameInfo.Rules.GetBuildingDamageRange(building.Type, (int)building.Level);
            }
            _mapObjectsManager.MapRadiusView.SetNewDamageRange(_selectedTileId, range);
        }

        /// <summary>
        /// The panel is visible only while a valid tile is selected and the controller is active.
        /// When the menu is enabled and the tile or its building has a task, the boost price is the
        /// current task's plus the queued tasks', and only its Boosters amount is shown. The tile's
        /// own task takes precedence over the building's.
        /// </summary>
        private void UpdateBuildingMenu()
        {
            TileInfo tile;

            if (_gameInfo.Map.TryGetValue(_selectedTileId, out tile) && IsActive)
            {
                bool isMenuEnabled = _pushParams.IsBuildingMenuAvaliableForTile(tile.UserId);
                _gameUi.SubtileView.Visible = true;
                _gameUi.SubtileView.UpdateMenu(tile, isMenuEnabled);

                if (isMenuEnabled && (tile.IsTaskAssigned || (tile.Building != null && tile.Building.IsTaskAssigned)))
                {
                    TileTask task = tile.IsTaskAssigned ? tile.Task : tile.Building.Task;
                    TileTask[] queuedTasks = tile.IsTaskAssigned ? tile.QueuedTasks : tile.Building.QueuedTasks;

                    ResourceArray price = _gameInfo.Rules.GetBoostPrice(task) + _gameInfo.Rules.GetBoostPrice(queuedTasks);
                    int clickPrice = price.Boosters;
                    _gameUi.SubtileView.UpdateBoostPrice(clickPrice, true);
                }
            }
            else
                _gameUi.SubtileView.Visible = false;
        }


        /// <summary>
        /// The building-menu predicate receives the tile owner's user id, and the other two receive
        /// tile positions. All three are called without null checks, so callers must set each one.
        /// </summary>
        public class PushParams : GameMapControllerBase.PushParams
        {
            public Predicate<int> IsBuildingMenuAvaliableForTile;
            public Predicate<TileId> IsGroupTransitionToTileAllowed;
            public Predicate<TileId> IsTileSelectionAllowed;
        }
    }
}
