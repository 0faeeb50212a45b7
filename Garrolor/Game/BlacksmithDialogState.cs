/*
 * Runs the fullscreen blacksmith screen for one tile. OnPush takes IGameCommands and TileInfo from
 * its arguments in any order and throws if either is missing. OnLevelLoaded finds and initializes
 * the view, then subscribes to building removal, and OnPop undoes that and clears every field. The
 * view calls back here to open the unit info dialog, cancel the running unit upgrade, or boost the
 * building's task.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class BlacksmithDialogState : GarrolorFullscreenStateWithBoostButton
    {
        private GameInfo _gameInfo;
        private TileInfo _tile;
        private IGameCommands _gameCommands;
        private BlacksmithDialogBehaviour _behaviour;
        
        public ITileBuilding Building
        { get { return _tile.Building; } }

        public void BuyUpgrade(UnitTypeId type)
        {
            int unitLevel = _gameInfo.Player.Realm.GetUnitTypeLevel(type);
            // Passes the unit's current level and the tile to the unit info dialog, which is
            // pushed on top of this state.
            StateManager.PushState<UnitInfoDialogNewState>(new UnitInfoDialogStateParams(type, unitLevel, true, _tile));
        }

        public void CancelUpgrade()
        {
            // Cancels the building's task cast to UnitUpgrade; when the task is another kind, the
            // cast yields null.
            _gameCommands.Units.CancelUpgradeUnit(_tile, Building.Task as UnitUpgrade);
        }

        /// <summary>
        /// True only when the building exists, has an assigned task, and the task's booster price
        /// does not exceed the realm's boosters. For example, a price of 3 with 3 in stock allows
        /// the boost.
        /// </summary>
        protected override bool CanBoost
        {
            get
            {
                ITileBuilding building = _tile.Building;
                return building != null && building.IsTaskAssigned  &&
                    _gameInfo.Rules.GetBoostPrice(building.Task).Boosters <= _gameInfo.RealmStats.Resources.Boosters;
            }
        }

        protected override void Boost()
        {
            _gameCommands.Boost.BoostTask(_tile, _tile.Building.Task);
        }

        protected override void OnPush(params object[] args)
        {
            _analyticsGameEvents.LogScreenToGoogleAnalytics("Blacksmith_screen");
            base.OnPush(args);
            // Arguments are matched by type, so order is free; if a type appears twice, the later
            // one wins.
            foreach (object argument in args)
            {
                if (argument is IGameCommands)
                {
                    _gameCommands = argument as IGameCommands;
                }
                else if (argument is TileInfo)
                {
                    _tile = argument as TileInfo;
                }
            }
            if (_gameCommands == null || _tile == null)
            {
                throw new Exception("IGameCommands and TileInfo are expected as state arguments");
            }
            _gameInfo = GameInfo.Instance;
        }

        protected override void OnPop()
        {
            base.OnPop();
            // Unsubscribes before _gameInfo is cleared, matching the subscription made in
            // OnLevelLoaded.
            _gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;
            _behaviour = null;
            _gameInfo = null;
            _tile = null;
            _gameCommands = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            _behaviour = ContentManager.GetComponent<BlacksmithDialogBehaviour>();
            _behaviour.Initialize(_gameInfo);
            // Subscribed only after the view is initialized, and removed again in OnPop.
            _gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
        }

        private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            // Exits when the removed building stands at this tile's position, so the screen never
            // outlives its blacksmith.
            if (_tile != null && _tile.Position == e.Object.Position)
            {
                Exit();
            }
        }
    }
}
