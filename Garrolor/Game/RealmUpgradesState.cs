/*
 * Screen state for the realm upgrades of one tile. OnPush takes the game commands and the tile
 * from the push arguments. OnLevelLoaded hands GameInfo to RealmUpgradesBehaviour and starts
 * listening for building removals, and OnPop stops listening and drops every reference. Cancel and
 * boost go through the game commands for the same tile.
 */
namespace Garrolor.Game
{
    public class RealmUpgradesState : GarrolorFullscreenStateWithBoostButton
    {
        public ITileBuilding Building { get { return _tile.Building; } }
        public virtual void OpenUpgradeDialog(RealmUpgradeId upgradeId)
        {
            StateManager.PushState<RealmInfoDialogState>(_gameCommands, _tile, upgradeId);
        }
        public void CancelUpgrade(RealmUpgrade task)
        {
            _gameCommands.Realm.CancelUpgrade(_tile, task);
        }
        protected override bool CanBoost
        {
            get
            {
                ITileBuilding building = Building;
                // Boosting needs an assigned task and at least as many boosters as its price; for
                // example, a price of 5 with exactly 5 held still allows it.
                if(building != null && building.IsTaskAssigned)
                {
                    return _gameInfo.Rules.GetBoostPrice(building.Task).Boosters <= _gameInfo.RealmStats.Resources.Boosters;
                }

                return false;
            }
        }
        protected override void Boost()
        {
            ITileBuilding building = Building;
            if (building != null && building.IsTaskAssigned)
            {
                _gameCommands.Boost.BoostTask(_tile, building.Task);
            }
        }
        protected sealed override string GetLevelName()
        {
            return "RealmUpgrades";
        }
        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Arguments may come in any order and unrelated ones are ignored; if a type appears
            // twice, the last one wins.
            foreach(object p in args)
            {
                if(p is IGameCommands)
                {
                    _gameCommands = p as IGameCommands;
                }
                else if(p is TileInfo)
                {
                    _tile = p as TileInfo;
                }
            }

            // Both arguments are required, and pushing without either of them throws.
            if(_gameCommands == null || _tile == null)
            {
                throw new System.Exception("IGameCommands and TileInfo are expected as state arguments");
            }

            _gameInfo = GameInfo.Instance;
            if(_tile.BuildingType == TileBuildingId.Palace)
            {
                // Only the palace logs this screen view to analytics.
                _analyticsGameEvents.LogScreenToGoogleAnalytics("Palace_screen");
            }
        }
        protected override void OnPop()
        {
            base.OnPop();

            // Unsubscribed before _gameInfo is cleared, because the event is reached through it;
            // this pairs with the subscription in OnLevelLoaded.
            _gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;

            _gameInfo = null;
            _gameCommands = null;
            _tile = null;
            _behaviour = null;
        }
        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _behaviour = ContentManager.GetComponent<RealmUpgradesBehaviour>();
            _behaviour.Initialize(_gameInfo);

            _gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
        }

        private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            // Exits when the building removed from the map stands on this state's tile, matched by
            // position.
            if(_tile != null && _tile.Position == e.Object.Position)
            {
                Exit();
            }
        }
        // ------------------------------------------------------------------------------------------------
        #region Fields
        protected GameInfo _gameInfo;
        protected TileInfo _tile;
        protected IGameCommands _gameCommands;
        protected RealmUpgradesBehaviour _behaviour;
        #endregion
    }
}
