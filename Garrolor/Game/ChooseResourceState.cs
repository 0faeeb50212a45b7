/*
 * A popup state that lets the player pick which income schema a building on one tile uses and
 * collect that tile's stored resources. OnPush takes the game info, command interface and tile
 * from its arguments; OnLevelLoaded finds the dialog, subscribes to building removal and draws it;
 * realm-stat syncs redraw it, and removal of the tile's building closes the state. OnPop undoes
 * both subscriptions and clears all references.
 */
using System;

using Garrolor.Server;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class ChooseResourceState : GarrolorState
    {
        #region variables

        private GameInfo _gameInfo;
        private IGameCommands _gameCommands;
        private TileInfo _tile;
        /// <summary>
        /// Null until OnLevelLoaded and again after OnPop, which is why the sync handler checks it.
        /// </summary>
        protected ChooseResourceDialogBehaviour _stateBehaviour;
        #endregion variables

        #region properties

        public GameInfo GameData
        {
            get { return _gameInfo; }
        }

        public TileInfo Tile
        {
            get { return _tile; }
        }

        #endregion properties

        #region methods

        public void ChooseColletableResource(int incomeSchema)
        {
            // The command is sent and the dialog rebuilt at once from the current game info.
            _gameCommands.Tiles.SetIncomeSchemaForBuilding(_tile.Building, incomeSchema);
            _stateBehaviour.Initialize(_gameInfo, _tile);
        }

        public void CollectResources(ResourceTypeId resourceType)
        {
            // Reported through the shared button-click event before any checks, so it fires even
            // when nothing is collected.
            OnButtonClick(ButtonClickId.CollectAllResources);

            var realmStats = _gameInfo.RealmStats;
            var storage = realmStats.GetStorage(_tile.Position);
            int count = storage[resourceType];
            // Caps the amount at free storage: capacity 100, filling 90 and 25 stored gives
            // min(10, 25) = 10 collected.
            int free = Math.Min(realmStats.TotalStorageCapacity - realmStats.StorageFilling, count);
            var resource = new ResourceArray(new ResourceValue(resourceType, free));
            // The dialog is only redrawn when a collect command is actually sent.
            if (!resource.IsEmpty && realmStats.CanCollectResources(resource))
            {
                _gameCommands.Tiles.CollectResources(_tile, resource);
                UpdateDialog();
            }
        }

        #endregion methods

        #region state methods

        public sealed override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Popup; }
        }

        protected sealed override string GetLevelName()
        {
            return "ChooseResource";
        }

        protected override void OnPush(params object[] args)
        {
            _analyticsGameEvents.LogScreenToGoogleAnalytics("Choose_resources_window");
            base.OnPush(args);

            // Arguments are matched by type, so their order does not matter; a later argument of
            // the same type replaces an earlier one, and other types are ignored.
            foreach (var arg in args)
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

            if (_gameCommands == null || _gameInfo == null  || _tile == null)
            {
                throw new Exception("GameInfo, IGarrolorTileView and IGameCommands are expected as state arguments");
            }

            // Subscribed here rather than in OnLevelLoaded, so syncs can arrive before the dialog
            // exists.
            _gameInfo.RealmStats.Synced += OnRealmStatsSynced;
        }

        protected override void OnPop()
        {
            base.OnPop();
            _gameInfo.RealmStats.Synced -= OnRealmStatsSynced;
            _gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;
            _gameCommands = null;
            _gameInfo = null;
            _tile = null;
            _stateBehaviour = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<ChooseResourceDialogBehaviour>();
            _gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
            UpdateDialog();
        }

        #endregion state methods

        #region callbacks

        private void OnRealmStatsSynced(object sender, EventArgs e)
        {
            if (_stateBehaviour != null)
                UpdateDialog();
        }

        private void UpdateDialog()
        {
            _stateBehaviour.Initialize(_gameInfo, _tile);
        }

        private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            // Buildings are matched by tile position, not by object identity.
            if (_tile != null && _tile.Position == e.Object.Position)
            {
                Exit();
            }
        }

        #endregion callbacks
    }
}
