/*
 * Base for fullscreen map states: it gathers the game data and command services, builds the map,
 * unit and UI modules through abstract hooks, and serves as the navigation and dialog hub that
 * other views call through IMapNavigationTools. Lifecycle callbacks run in a set order:
 * dependencies are resolved first, modules are created and events subscribed when the level loads,
 * the shared UI is wired on activation, and everything is torn down on pop. Most navigation
 * methods push a dialog state onto StateManager, passing this state, _gameInfo or _gameCommands as
 * arguments. AskForAttack decides, from ownership and shield status, whether an attack runs at
 * once, needs confirmation or is refused.
 */
using System;
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using MvcView = PrineFen.Foundation.MvcViewModel.MvcView;
using MvcViewModel = PrineFen.Foundation.MvcViewModel.MvcViewModel;

namespace Garrolor.Game
{
    public abstract class MapBaseState : GarrolorFullscreenState, IMapNavigationTools, IGameAppTools
    {
        /// <summary>
        /// The event is static, so handlers attach to the type rather than to one map state and
        /// stay attached until they are removed.
        /// </summary>
        public static event Action<bool> ChatButtonClickEvent
        {
            add { _chatButtonClickEvent += value; }
            remove { _chatButtonClickEvent -= value; }
        }

        protected GameInfo _gameInfo;
        protected GameObject _resourceScene;
        protected MapAttributes _mapAttributes;
        protected IGameCommands _gameCommands;
        protected ISharedGameUi _sharedUi;
        /// <summary>
        /// Created in CreateExtraModules, so it stays null until the level has loaded;
        /// OpenAdditionalWorkerBuyDialog needs it set.
        /// </summary>
        protected StateQueueManager _stateQueueManager;

        private static event Action<bool> _chatButtonClickEvent;

        public IMapNavigationTools MapNavigationTools
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Targets the capital by default; a paralyzed lord's view goes to the first hero whose
        /// UserId matches the player, and falls back to the capital when no such hero exists.
        /// </summary>
        public void MoveCameraToCapitalTile()
        {
            var tilePosition = _gameInfo.Player.Realm.CapitalPosition;

            if (_gameInfo.Player.State == UserStateId.LordIsParalized)
            {
                var playerId = _gameInfo.Player.Id;

                foreach (var hero in _gameInfo.UnitManager.Heroes)
                {
                    if (hero.UserId == playerId)
                    {
                        tilePosition = hero.Position;
                        break;
                    }
                }
            }

            MoveCameraOnTile(tilePosition, 0.5f);
        }

        public void OpenAdditionalWorkerBuyDialog()
        {
            _stateQueueManager.AddStateCall<AdditionalWorkerState>(this);
        }
        #region Abstract methods

        protected abstract void CreateMapViewModule();

        protected abstract void CreateUnitViewModule();

        protected abstract void SubscribeForEvents();

        protected abstract void UnsubscribeForEvents();

        protected abstract void CreateUiModule();

        #endregion

        
        #region GarrolorState handlers

        protected virtual void CreateExtraModules()
        {
            // The queue manager lives as a component on the content root, and it is initialized
            // with this state as its owner.
            _stateQueueManager =  ContentManager.Root.AddComponent<StateQueueManager>();
            _stateQueueManager.Initialize(this);
        }

        protected virtual void DestroyModules()
        {
            // Once these are cleared, any navigation method called after pop hits a null
            // reference.
            _gameInfo = null;
            _gameCommands = null;
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameCommands = ResolveDependency<IGameCommands>();
            _gameInfo = GameInfo.Instance;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            // The modules are built first, and event subscription comes last, so handlers attach
            // only after every module exists.
            CreateUiModule();
            CreateMapViewModule();
            CreateUnitViewModule();
            CreateExtraModules();
            SubscribeForEvents();
        }

        protected override void OnPop()
        {
            base.OnPop();
            // Handlers are removed before DestroyModules clears the fields they might use.
            UnsubscribeForEvents();
            DestroyModules();
        }

        protected override void OnAddContent(GameObject go)
        {
            base.OnAddContent(go);

            // The first added content object that has a SharedUiBehaviour becomes the shared UI;
            // while none is found, _sharedUi stays null and later content is still checked.
            if (_sharedUi == null)
            {
                var sharedUiBehaviour = go.GetComponent<SharedUiBehaviour>();
                _sharedUi = sharedUiBehaviour;

                if (sharedUiBehaviour != null)
                {
                    sharedUiBehaviour.ButtonClickEvent += OnButtonClick;
                }
            }
        }

        protected override void OnActivate(bool firstActivated)
        {
            base.OnActivate(firstActivated);
            // This runs on every activation, not only the first, so the shared UI is
            // re-initialized and its army view refreshed each time the map returns to the top.
            InitializeDebugStatistics();
            InitializeSharedUi();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            var sharedUiBehaviour = _sharedUi as SharedUiBehaviour;

            if (sharedUiBehaviour != null)
            {
                sharedUiBehaviour.ButtonClickEvent -= OnButtonClick;
            }
        }

        #endregion

        #region IGarrolorGameSceneState

        /// <summary>
        /// Sealed, so every derived map state reports the same fixed 100×100×100 level size.
        /// </summary>
        public sealed override Vector3 GetLevelSize()
        {
            return new Vector3(100, 100, 100);
        }

        #endregion

        #region IMapNavigationTools

        #region Camera Navigation

        public abstract Coroutine MoveCameraOnTile(TileId tileId, float animationTime = 0.5f);

        public abstract Coroutine FocusOnGroup(UnitGroup group, float animationTime = 0.5f);

        #endregion

        /// <summary>
        /// Virtual, so an override also changes OpenStrongholdDiplomacyDialog, which forwards here.
        /// </summary>
        public virtual void OpenUserInfoDialog(IUserInfo userInfo)
        {
            var param = new UserProfileState.PushParams(userInfo, this, _gameInfo.World.Name);

            // PDA show user
            StateManager.PushState<UserProfileState>(param);
        }

        public void OpenStrongholdDiplomacyDialog(IUserInfo userInfo)
        {
            OpenUserInfoDialog(userInfo);
        }   

        public void OpenAutoBattleView(UnitBattle unitBattle)
        {
            StateManager.PushState<GameAutoBattleState>(unitBattle, _gameInfo, _gameCommands);
        }

        public void OpenDestroyBuildingDialog(TileInfo tile)
        {
            StateManager.PushState<CancelOrDestroyBuildingDialog>(tile);
        }

        public void OpenCancelRoadDialog(TileInfo tile)
        {
            StateManager.PushState<CancelOrDestroyRoadDialog>(tile);
        }

        public void OpenBuildingInfoDialog(TileInfo tile, TileBuildingId buildingType, bool isInfoOnly)
        {
            // The level is read from tile.Building, so the tile must hold a building.
            var mode = isInfoOnly ? UpgradeDialogViewModeId.Info : UpgradeDialogViewModeId.Upgrade;
            var level = tile.Building.Level;

            var param = new BuildingInfoDialog.PushParams(
                tile,
                buildingType,
                level,
                mode);

            StateManager.PushState<BuildingInfoDialog>(param);
        }

        public void OpenCreateNewBuildingDialog(TileInfo tile)
        {
            StateManager.PushState<CreateBuildingDialogState>(tile, _gameInfo, _gameCommands);
        }

        public void OpenTrainUnitDialog(TileInfo tile)
        {
            StateManager.PushState<CreateUnitState>(_gameInfo, tile, _gameCommands);
        }

        public void OpenHeroRespawnDialog(TileInfo tile)
        {
            StateManager.PushState<AltarDialog>(tile);
        }

        public void OpenUpgradeRoadsDialog(TileInfo tile)
        {
            StateManager.PushState<UpgradeRoadsDialogState>(_gameCommands.Tiles, tile);
        }

        public void OpenChooseResourceDialog(TileInfo tile)
        {
            StateManager.PushState<ChooseResourceState>(_gameInfo, _gameCommands, tile);
        }

        public void OpenRealmUpgradeDialog(TileInfo tile)
        {
            StateManager.PushState<RealmUpgradesState>(tile, _gameCommands);
        }

        public void OpenMarketDialog(TileInfo tile)
        {
            StateManager.PushState<MarketState>(_gameCommands, tile);
        }

        public void OpenTileInfoDialog(TileInfo tile)
        {
            StateManager.PushState<TileInfoDialogState>(_gameInfo, tile);
        }

        public void OpenGarrisonDialog(TileInfo tile)
        {
            StateManager.PushState<GarrisonDialogState>(_gameCommands, tile);
        }

        public void OpenStorageDialog(TileInfo tile)
        {
            StateManager.PushState<StorageState>(_gameInfo, _gameCommands, tile);
        }

        public void OpenBlacksmithDialog(TileInfo tile)
        {
            StateManager.PushState<BlacksmithDialogState>(_gameInfo, _gameCommands, tile);
        }

        public void OpenMapSignsDialog(TileInfo tile)
        {
            // MapSignsDialogState matches its arguments by type, so the order here does not matter
            // to it, and it ignores the GameInfo.
            StateManager.PushState<MapSignsDialogState>(_gameInfo, _gameCommands, tile);
        }

        public void OpenDiplomacyDialog(TileInfo tile)
        {
            // The diplomacy screen opens only when the player owns an Embassy; otherwise a
            // localized OK message box asks them to build one.
            int playerId = _gameInfo.Player.Id;
            bool exists = _gameInfo.Map.Buildings.Contains(TileBuildingId.Embassy, playerId);

            if (exists)
            {
                StateManager.PushState<DiplomacyState>(
                    this,         //Map State.
                    _gameInfo,
                    _gameCommands,
                    tile);
            }
            else
            {
                string message = "embassy.build_embassy_message".Localized();
                string header = "embassy.build_embassy_header".Localized();
                AppTools.MessageBox(message, header, PopupMessageTypeId.Ok);
            }
        }
      
        public void ShowArmyManagementDialog(UnitGroup unitGroup)
        {
            // While another state is active above the map, the call does nothing.
            if (IsActive)
            {
                StateManager.PushState<ArmyManagementDialogState>(unitGroup, _gameInfo, this);
            } 
        }

        public void OpenPrivateChat(int userId)
        {
            // Needs _sharedUi, which is set only once content with a SharedUiBehaviour has been
            // added.
            _sharedUi.Chat.OpenPrivateChat(userId);
        }

        public void OpenMailbox(int tabToOpen = 0)
        {
            // Only the active state is checked, so a MailboxState lower in the stack does not stop
            // a new one from being pushed.
            bool isMailboxActive = StateManager.ActiveState is MailboxState;

            if (!isMailboxActive)
            {
                StateManager.PushState<MailboxState>(new MailboxState.PushParams(this, tabToOpen));
            }
        }

        #endregion

        private void InitializeSharedUi()
        {
            // Only a SharedUiBehaviour receives the init data, but the army view is refreshed for
            // any shared UI implementation.
            if (_sharedUi != null)
            {
                var sharedUiBehaviour = _sharedUi as SharedUiBehaviour;

                if (sharedUiBehaviour != null)
                {

                    sharedUiBehaviour.Initialize(new SharedUiInitdata
                    {
                        GameAppTools = this,
                        GameInfo = _gameInfo,
                        GameResources = GameResources,
                        MapNavigationTools = this,
                        MessageCommands = _gameCommands.Messages
                    });

                    // Removing the handler before adding it leaves exactly one subscription, even
                    // when OnAddContent already subscribed or activation repeats.
                    sharedUiBehaviour.ButtonClickEvent -= OnButtonClick;
                    sharedUiBehaviour.ButtonClickEvent += OnButtonClick;
                }

                _sharedUi.ArmyManager.UpdateView();
            }
        }

        private void InitializeDebugStatistics()
        {
            var debugStats = ResolveDependency<DebugStatistics>();
            debugStats.SetMapNavigationTools(this);
        }

        public abstract void OpenStore();

        /// <summary>
        /// The defender comes from the tile owner, and if the tile has no owner, from a group
        /// standing on the target tile. With no defender found (id 0) or no callback, nothing
        /// happens, and a shielded defender gets a warning with no callback. Ids -1 and -3, or an
        /// enemy while the player has no shield, run onConfirmed at once. Otherwise a confirmation
        /// box runs it only on OK. Example: a shielded player attacking user 42 is asked to confirm
        /// with the shield-lost warning.
        /// </summary>
        public void AskForAttack(UnitGroup group, TileId targetPosition, Action onConfirmed)
        {
            var tile = _gameInfo.Map.GetValue(targetPosition);
            int targetId = tile == null ? 0 : tile.UserId;

            if (targetId == 0)
            {
                var targetGroup = _gameInfo.UnitManager.Groups.SelectOne(targetPosition);

                if (targetGroup != null)
                {
                    targetId = targetGroup.UserId;
                }
            }

            if (targetId == 0 || onConfirmed == null)
            {
                return;
            }

            IUserInfo attackedUser = _gameInfo.Users.GetValue(targetId);
            IUserInfo player = _gameInfo.Player;
            bool playerShield = player.Realm.IsUnderShieldProtection;
            // GetValue may return null for an unknown id; such a target counts as unshielded and
            // not an enemy, so it always leads to confirmation.
            bool attackedShield = attackedUser != null && attackedUser.Realm.IsUnderShieldProtection;

            string title = "battles.battle_start_title".Localized();

            if (attackedShield)
            {
                AppTools.MessageBox(
                    "battles.cant_attack_shield_warning".Localized(), 
                    title, 
                    PopupMessageTypeId.Warning);

                return;
            }

            string text = string.Empty;

            if (playerShield && targetId != -1 && targetId != -3)
            {
                text = "battles.shield_lost_warning".Localized();
            }
            else
            {
                text = "battles.battle_start_massage".Localized();
            }

            if (targetId == -1 || targetId == -3 || (attackedUser != null && attackedUser.IsEnemy && !playerShield))
            {
                onConfirmed();
            }
            else
            {
                var popup = AppTools.ConfirmationBox(text, title, PopupMessageTypeId.Warning);

                popup.PopupClosed += delegate(object sender, PopupEventArgs args)
                {
                    if (args.Command == PopupCommandId.OK)
                    {
                        onConfirmed();
                    }
                };
            }
        }
    }
}
