/*
 * Drives an altar screen where the player hires, respawns, boosts or cancels the spawn of one hero
 * on one tile. OnPush reads the hero item, tile, resources and completed-id set from the push
 * arguments, then subscribes to game-state collections and to the view's button events. Each
 * remote change and each click funnels into UpdateButtons and UpdatePriceVisualization, which
 * recompute visibility and enablement from the tile's building, its current task and realm
 * resources. Update refreshes the task progress bar every frame, and OnPop removes the same
 * subscriptions that OnPush added.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Threading;
using PrineFen.Garrolor.Controllers;
using PrineFen.Garrolor.ServerApi;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Base for altar substates: T is the view that shows hero info, price, task progress and
    /// buttons, and derived classes supply the back-button behaviour.
    /// </summary>
    public abstract class AltarSubstateBase<T> : GarrolorSubstate<T>, IAltarSubstate where T : AltarSubstateBehaviourBase
    {
        #region Private fields
        private IGameResources _gameResources;
        private IGameCommands _gameCommands;
        private GameInfo _gameInfo;
        private HeroStoreItem _heroItem;
        private TileInfo _tile;
        /// <summary>
        /// Ids whose spawn has finished without being canceled; the set may be passed in by the
        /// caller, so it can be shared with other substates that receive the same instance.
        /// </summary>
        private HashSet<int> _complitedElements;
        #endregion

        #region Protected properties
        protected IGameResources GameResources 
        {
            get
            {
                return _gameResources;
            }
        }

        protected HeroStoreItem HeroItem
        {
            get
            {
                return _heroItem;
            }
            set
            {
                _heroItem = value;
            }
        }

        protected TileInfo Tile
        {
            get
            {
                return _tile;
            }
        }

        protected HashSet<int> CompletedElements
        {
            get
            {
                return _complitedElements;
            }
        }
        #endregion

        #region Protected abstract methods
        protected abstract void OnBackButtonClicked();
        #endregion

        #region Protected virtual methods

        /// <summary>
        /// Shows the hero's preview sprite, localized name and level; when no hero item was passed
        /// it leaves the view unchanged.
        /// </summary>
        protected virtual void UpdateHeroInfo()
        {
            if (_heroItem != null)
            {
                Sprite previewImage = GameResources.GetHeroPreviewImage(_heroItem.Type);
                var message = MessageHelpers.GetHeroLocalizedDescription(_heroItem.Type);
                SubstateBehaviour.SetPreviewImage(previewImage);
                SubstateBehaviour.SetHeroInfo(message.Name, _heroItem.Level);
            }    
        }

        /// <summary>
        /// Relies on _gameInfo, which is set in OnInitDependencies. Every handler added here must
        /// be removed in UnSubscribeForEvents, or handlers pile up on the shared game collections
        /// each time the substate is pushed.
        /// </summary>
        protected virtual void SubscribeForEvents()
        {
            _gameInfo.RealmStats.Synced += OnRealmStatsSynced;
            _gameInfo.TaskManager.HeroSpawns.ObjectAdded += OnHeroSpawnAdded;
            _gameInfo.TaskManager.HeroSpawns.ObjectRemoved += OnHeroSpawnRemoved;
            _gameInfo.UnitManager.Groups.ObjectChanged += OnGroupChanged;
            _gameInfo.TaskManager.Routes.ObjectChanged += OnRouteChanged;
            _gameInfo.TaskManager.TileBuildingTasks.ObjectRemoved += OnTileBuildingTaskRemoved;
            SubstateBehaviour.HireButtonClicked += OnHireButtonClicked;
            SubstateBehaviour.BackButtonClicked += OnBackButtonClicked;
            SubstateBehaviour.CancelButtonClicked += OnCancelButtonClicked;
        }

        protected virtual void UnSubscribeForEvents()
        {
            _gameInfo.RealmStats.Synced -= OnRealmStatsSynced;
            _gameInfo.TaskManager.HeroSpawns.ObjectAdded -= OnHeroSpawnAdded;
            _gameInfo.TaskManager.HeroSpawns.ObjectRemoved -= OnHeroSpawnRemoved;
            _gameInfo.UnitManager.Groups.ObjectChanged -= OnGroupChanged;
            _gameInfo.TaskManager.Routes.ObjectChanged -= OnRouteChanged;
            _gameInfo.TaskManager.TileBuildingTasks.ObjectRemoved -= OnTileBuildingTaskRemoved;
            SubstateBehaviour.HireButtonClicked -= OnHireButtonClicked;
            SubstateBehaviour.BackButtonClicked -= OnBackButtonClicked;
            SubstateBehaviour.CancelButtonClicked -= OnCancelButtonClicked;
        }

        /// <summary>
        /// Does nothing until the tile has a building. isSameTask means the building is already
        /// spawning this hero type and the hero is not yet in the completed set; in that case hire
        /// is hidden and cancel, boost and progress are shown. Example: altar level 2 with a
        /// minimum of 3 hides the hire button and shows the upgrade-altar message.
        /// </summary>
        protected virtual void UpdateButtons()
        {
            ITileBuilding building = _tile.Building;
            if (building != null)
            {
                int altarMinLevel = _gameInfo.Rules.GetHeroMinAltarLevel(_heroItem.Type);
                byte buildingLevel = building.Level;
                bool isAltarLevelEnough = buildingLevel >= altarMinLevel;
                bool isTaskAssigned = building.IsTaskAssigned;
                HeroSpawn heroSpawn = isTaskAssigned ? building.Task as HeroSpawn : null;
                bool isSameTask = heroSpawn != null && heroSpawn.HeroType == _heroItem.Type && !_complitedElements.Contains(_heroItem.Id);
                // Cancel and boost stay disabled while the spawn is not yet initialized on the
                // server or while the tile or building is suspended.
                bool disableTaskButtons = isSameTask && (!heroSpawn.IsInitialized || _tile.IsSuspended || building.IsSuspended);
                bool isAnotherHeroOnTile = IsAnotherHeroOnTile();
                // Hire is clickable only with no hero group on the tile, and only when the
                // building is idle, already runs this hero's spawn, or holds a finished spawn.
                bool isHireButtonEnabled = !isAnotherHeroOnTile && (!isTaskAssigned || isSameTask || (heroSpawn != null && heroSpawn.IsFinished));
                bool isHired = _heroItem.Status == HeroStoreItemStatusId.Hired;
                SubstateBehaviour.ShowHireButton(isAltarLevelEnough && !isHired && !_complitedElements.Contains(_heroItem.Id) && !isSameTask);
                SubstateBehaviour.SetHireButtonText(_heroItem.Status == HeroStoreItemStatusId.Dead ? "buttons.respawn".Localized().ToUpper()
                    : "buttons.hire".Localized().ToUpper());
                SubstateBehaviour.ShowCancelButton(isSameTask);
                SubstateBehaviour.ShowBoostButton(isSameTask);
                SubstateBehaviour.ShowTaskProgress(isSameTask);
                SubstateBehaviour.EnableHireButton(isHireButtonEnabled);
                SubstateBehaviour.EnableCancelButton(!disableTaskButtons);
                SubstateBehaviour.EnableBoostButton(!disableTaskButtons);
                SubstateBehaviour.ShowConstraintMessage(!isAltarLevelEnough && !isHired, string.Format("hero_spawn.upgrade_altar".Localized(), altarMinLevel));
                // Tooltip ids are set only when hire is disabled; a hero on the tile takes
                // precedence over another task. If neither applies, the previous tooltip is left
                // in place.
                if (!isHireButtonEnabled)
                {
                    if (isAnotherHeroOnTile)
                    {
                        SubstateBehaviour.SetHireDisabledTooltip("upgrades.another_hero_on_tile");
                    }
                    else if (!isSameTask)
                    {
                        SubstateBehaviour.SetHireDisabledTooltip("upgrades.another_task_in_progress_message");
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: UpdatePriceVisualization runs last, so its resource check can only narrow
        /// the hire enablement set by UpdateButtons, and its tooltip overrides the ones set there.
        /// </summary>
        protected void UpdateView()
        {
            UpdateHeroInfo();
            UpdateButtons();
            UpdatePriceVisualization();
        }

        #endregion

        #region IAltarSubstate implementation
        public bool CanBoostHeroSpawn
        {
            get
            {
                // Compares the booster price of a one-unit boost for this hero type with the
                // realm's stock, e.g. a cost of 3 with 5 owned gives true.
                int boostersCount = _gameInfo.Rules.GetHeroSpawnBoostPrise(_heroItem.Type, 1).Boosters;
                return boostersCount <= _gameInfo.RealmStats.Resources.Boosters;
            }
        }

        public void BoostHeroSpawn()
        {
            // Both task buttons are disabled before the command is sent to block a second request;
            // they are re-enabled only when a later UpdateButtons pass finds the task still
            // running.
            SubstateBehaviour.EnableCancelButton(false);
            SubstateBehaviour.EnableBoostButton(false);
            _gameCommands.Boost.BoostTask(_tile, ((ITaskOwner<TileBuildingTask>)_tile.Building).Task);
        }

        #endregion

        #region Substate implementation
        protected override void OnPush(object[] args)
        {
            base.OnPush(args);
            // Arguments must be parsed before subscribing, because several handlers read _tile and
            // _heroItem.
            ParseArguments(args);
            SubscribeForEvents();
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameCommands = ResolveDependency<IGameCommands>();
            _gameInfo = GameInfo.Instance;
        }

        protected override void OnPop() 
        {
            base.OnPop();
            UnSubscribeForEvents();
        }
        #endregion

        #region MonoBehaviour implementation
        private void Update()
        {
            ITileBuilding building = _tile.Building;
            if (building != null && building.IsTaskAssigned)
            {
                TileBuildingTask curTask = building.Task;
                // Remaining seconds are EstimatedTime minus ElapsedTime, e.g. 120 - 45 gives 75
                // seconds. This runs for any task assigned to the building, not only hero spawns.
                string timeLeft = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(curTask.EstimatedTime - curTask.ElapsedTime));
                string buildingTaskTimeLeft = string.Format("date_time.time_left".Localized(), timeLeft);
                SubstateBehaviour.SetTaskProgress(curTask.Progress, buildingTaskTimeLeft);
            }
        }
        #endregion

        #region Private events handlers
        /// <summary>
        /// Matches arguments by runtime type, so order does not matter, and a later argument of the
        /// same type overrides an earlier one. A missing completed set becomes a new empty set; a
        /// missing resources object or tile throws, while a missing hero item is allowed.
        /// </summary>
        private void ParseArguments(object[] args)
        {
            foreach (object arg in args)
            {
                if (arg is IGameResources)
                {
                    _gameResources = arg as IGameResources;
                }
                else if (arg is HeroStoreItem)
                {
                    _heroItem = arg as HeroStoreItem;
                }
                else if (arg is TileInfo)
                {
                    _tile = arg as TileInfo;
                }
                else if (arg is HashSet<int>)
                {
                    _complitedElements = arg as HashSet<int>;
                }
            }

            if (_complitedElements == null)
            {
                _complitedElements = new HashSet<int>();
            }

            if (_gameResources == null || _tile == null)
            {
                throw new Exception("IGameResources and TileInfo are expected as substate arguments.");
            }
        }

        /// <summary>
        /// isLimitEnough checks that this hero's limit cost fits in the remaining realm capacity,
        /// e.g. cost 2 with count 8 and limit 10 gives 10 &lt;= 10, true; with count 9 it is false.
        /// </summary>
        private void UpdatePriceVisualization()
        {
            if (_heroItem != null)
            {
                HeroTypeId heroType = _heroItem.Type;
                RealmStatistics stats = _gameInfo.RealmStats;
                int currentHexacoins = _heroItem.Price[ResourceTypeId.Hexacoin];
                bool isHexacoinsEnough = currentHexacoins <= stats.Resources[ResourceTypeId.Hexacoin];
                int boostCost = _gameInfo.Rules.GetHeroSpawnBoostPrise(_heroItem.Type, 1).Boosters;

                int currentLimit = _gameInfo.Rules.GetHeroLimit(heroType);
                bool isLimitEnough = currentLimit + stats.Count <= stats.Limit;

                // The hero item's CreateTime is passed as the time value, which the view formats
                // as seconds.
                SubstateBehaviour.SetPrice(currentHexacoins, isHexacoinsEnough, currentLimit, isLimitEnough, boostCost, _heroItem.CreateTime);
            }
        }

        private void OnRealmStatsSynced(object sender, EventArgs e)
        {
            UpdatePriceVisualization();
        }

        /// <summary>
        /// Switches the view to the in-progress layout immediately, with cancel and boost disabled
        /// until the spawn arrives and UpdateButtons sees it initialized.
        /// </summary>
        private void OnHireButtonClicked()
        {
            SubstateBehaviour.ShowHireButton(false);
            SubstateBehaviour.ShowTaskProgress(true);
            SubstateBehaviour.ShowCancelButton(true);
            SubstateBehaviour.ShowBoostButton(true);
            SubstateBehaviour.EnableCancelButton(false);
            SubstateBehaviour.EnableBoostButton(false);
            _gameCommands.Units.CreateHero(_heroItem, _tile);
        }
        
        private void OnCancelButtonClicked()
        {
            ITileBuilding building = _tile.Building;
            if (building != null)
            {
                _gameCommands.Units.CancelHeroSpawn(_tile, building.Task as HeroSpawn);
                SubstateBehaviour.EnableCancelButton(false);
                SubstateBehaviour.EnableBoostButton(false);
            }
        }

        private void OnHeroSpawnRemoved(object sender, RemoteObjectEventArgs<HeroSpawn> e)
        {
            HeroSpawn heroSpawn = e.Object;
            // Only finished, non-canceled spawns mark the id as completed, and that hides the hire
            // button for that hero afterwards.
            if (heroSpawn.IsFinished && heroSpawn.Status != TaskStatusId.Canceled)
            {
                _complitedElements.Add(e.Object.CatalogId);
            }
            UpdateButtons();
            UpdatePriceVisualization();
        }

        private void OnHeroSpawnAdded(object sender, RemoteObjectEventArgs<HeroSpawn> e)
        {
            UpdateButtons();
            UpdatePriceVisualization();
        }

        private void OnRouteChanged(object sender, RemoteObjectEventArgs<UnitRoute> e)
        {
            UnitRoute route = e.Object;
            TileId[] path = route.Path;
            // The last reached waypoint is path[CurrentWaypointIndex - 1], e.g. index 3 checks
            // path[2] against the tile. Index 0 is skipped because no waypoint has been reached
            // and the subtraction would give -1.
            if(route.CurrentWaypointIndex != 0)
            {
                TileId currentTile = path[route.CurrentWaypointIndex - 1];
                if (currentTile == _tile.Position)
                {
                    UpdateButtons();
                }
            }
        }

        private void OnGroupChanged(object sender, RemoteObjectEventArgs<UnitGroup> e)
        {
            UnitGroup group = e.Object;
            // Only the local player's groups carrying a hero at this tile trigger a refresh.
            if (group.Hero != null && group.Position == _tile.Position && group.UserId == _gameInfo.Player.Id)
            {
                UpdateButtons();
            }
        }

        private void OnTileBuildingTaskRemoved(object sender, RemoteObjectEventArgs<TileBuildingConstruction> e)
        {
            TileBuildingConstruction objBuilding = e.Object;
            // A finished construction may change the building level, and that level decides
            // whether the altar meets the hero's minimum.
            if (objBuilding.IsFinished)
            {
                UpdateButtons();
            }
        }

        /// <summary>
        /// Returns true for any group with a hero at the tile position; unlike OnGroupChanged it
        /// does not check the group's owner.
        /// </summary>
        private bool IsAnotherHeroOnTile()
        {
            ReadOnlyList<UnitGroup> groups = _gameInfo.UnitManager.Groups.Select(_tile.Position);
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].Hero != null)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
