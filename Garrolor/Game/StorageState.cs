/*
 * Fullscreen storage screen with a resources HUD. OnPush collects GameInfo, IGameCommands and an
 * optional TileInfo from its arguments. OnLevelLoaded initializes StorageBehaviour with either the
 * realm-wide resources or the storage at the tile's position, then listens for building removals.
 * The state exits when the building on its own tile is removed. OpenMarketDialog pushes
 * MarketState with the same commands and tile.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// State of Storage Structure
    /// </summary>
    public class StorageState : GarrolorFullscreenStateWithResourcesHud
    {
        private GameInfo _gameInfo;
        private TileInfo _tile;
        private IGameCommands _gameCommands;
        
        public StorageState()
        {
        }

        public void OpenMarketDialog()
        {
            StateManager.PushState<MarketState>(_gameCommands, _tile);
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);
            
            foreach (object arg in args)
            {
                if (arg is GameInfo)
                {
                    _gameInfo = arg as GameInfo;
                }
                else if (arg is IGameCommands)
                {
                    _gameCommands = arg as IGameCommands;
                }
                else if (arg is TileInfo)
                {
                    _tile = arg as TileInfo;
                }
            }

            // TileInfo is not checked. A null tile selects realm-wide resources in OnLevelLoaded
            // and stops OnBuildingRemoved from ever exiting.
            if (_gameCommands == null || _gameInfo == null)
            {
                throw new Exception("GameInfo, TileInfo and IGameCommands are expected as state arguments");
            }
        }
        
        protected override void OnPop()
        {
            base.OnPop();
            // Unsubscribes before _gameInfo is cleared, since the handler was attached through it.
            // This line expects OnLevelLoaded to have run.
            _gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;
            _gameInfo = null;
            _gameCommands = null;
            _tile = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            StorageBehaviour behaviour = ContentManager.GetComponent<StorageBehaviour>();

            ResourceArray storageResources = (_tile == null)
                ? _gameInfo.RealmStats.Resources
                : _gameInfo.RealmStats.GetStorage(_tile.Position);
            
            behaviour.Initialize(_gameInfo, storageResources);

            _gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
        }

        private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            // Matches the removed building by tile position. Removals elsewhere on the map are
            // ignored.
            if(_tile != null && _tile.Position == e.Object.Position)
            {
                Exit();
            }
        }
    }
}
