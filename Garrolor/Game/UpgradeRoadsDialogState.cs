/*
 * Popup state for upgrading or destroying the road on one tile. It takes a TileInfo and an
 * IGameCommands_Tiles from its push arguments and reads GameInfo.Instance. On the first level load
 * it initializes UpgradeRoadDialogBehaviour and subscribes to task-sync, map-change and realm-stat
 * events, which either rebuild the view or close the popup. OnPop removes those subscriptions.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public class UpgradeRoadsDialogState : GarrolorState
    {
        private IGameCommands_Tiles _gameCommands;
        private TileInfo _tile;
        private GameInfo _gameInfo;

        private UpgradeRoadDialogBehaviour _stateBehaviour;

        #region Constructors
        public UpgradeRoadsDialogState()
        {
        }
        #endregion

        #region Operations
        /// <summary>
        /// Sends the create-or-upgrade command and exits at once, without waiting for the result.
        /// </summary>
        public void UpgradeRoads()
        {
            _gameCommands.CreateOrUpgradeRoads(_tile);
            Exit();
        }

        /// <summary>
        /// Switches to CancelOrDestroyRoadDialog, passing the tile, this state's type and an array
        /// holding the tile and the commands.
        /// </summary>
        public void DestroyRoad()
        {
            StateManager.SetState<CancelOrDestroyRoadDialog>(_tile, typeof(UpgradeRoadsDialogState), new object[] { _tile, _gameCommands });
        }
        #endregion

        #region Overrides
        public override StatePresentationModeId PresentationMode
        {
            get
            {
                return StatePresentationModeId.Popup;
            }
        }


        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            foreach (var argument in args)
            {
                if (argument is TileInfo)
                {
                    _tile = argument as TileInfo;
                }
                else if (argument is IGameCommands_Tiles)
                {
                    _gameCommands = argument as IGameCommands_Tiles;
                }
            }

            // Both arguments are required, and argument order does not matter; GameInfo comes from
            // the singleton rather than from the arguments.
            if (_gameCommands == null || _tile == null)
            {
                throw new Exception("TileInfo and IGameCommands_Buildings are expected as state arguments");
            }

            _gameInfo = GameInfo.Instance;
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);
        }

        protected override void OnPop()
        {
            base.OnPop();

            _gameInfo.TaskManager.CollectionSynced -= OnTaskManagerCollectionSynced;
            _gameInfo.Map.ObjectChanged -= OnTileChanged;
            _gameInfo.RealmStats.Synced -= OnRealmStatsSynced;

            _gameCommands = null;
            _gameInfo = null;
            _tile = null;
            _stateBehaviour = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            // The null check keeps a repeated level load from initializing the view again or
            // adding the event handlers twice.
            if (_stateBehaviour == null)
            {
                _stateBehaviour = ContentManager.GetComponent<UpgradeRoadDialogBehaviour>();

                _stateBehaviour.Initialize(_tile, _gameInfo);
                _gameInfo.TaskManager.CollectionSynced += OnTaskManagerCollectionSynced;
                _gameInfo.Map.ObjectChanged += OnTileChanged;
                _gameInfo.RealmStats.Synced += OnRealmStatsSynced;
            }
        }
        #endregion

        private void OnTaskManagerCollectionSynced(object sender, EventArgs e)
        {
            if (_stateBehaviour != null)
            {
                _stateBehaviour.Initialize(_tile, _gameInfo);
            }
        }

        /// <summary>
        /// Closes the popup only when this same tile changes and now belongs to another user.
        /// </summary>
        private void OnTileChanged(object sender, RemoteObjectEventArgs<TileInfo> e)
        {
            if (_tile != null && e.Object.Id == _tile.Id && e.Object.UserId != _gameInfo.Player.Id)
            {
                Exit();
            }
        }

        /// <summary>
        /// Rebuilds the view because resource amounts and free builders feed the cost rows and the
        /// upgrade button.
        /// </summary>
        private void OnRealmStatsSynced(object sender, EventArgs e)
        {
            _stateBehaviour.Initialize(_tile, _gameInfo);
        }

    }
}
