/*
 * Screen state for choosing a building to place on a tile. OnPush takes GameInfo, IGameCommands
 * and TileInfo from its arguments and throws if any is missing. OnLevelLoaded then sets up
 * CreateBuildingDialogBehaviour with the building list and subscribes to map changes, and OnPop
 * unsubscribes and drops the references. Both create and info requests push a BuildingInfoDialog
 * in different view modes. The state exits when the tile gains a building or passes to another
 * player.
 */
using System;
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class CreateBuildingDialogState : GarrolorFullscreenState
    {
        private GameInfo _gameInfo;
        protected TileInfo _tile;
        private IGameCommands _gameCommands;
        protected CreateBuildingDialogBehaviour _levelBehaviour;

        /// <summary>
        /// Building does not start here. It opens the info dialog in Upgrade mode for the chosen
        /// type and level. Subclasses can override this.
        /// </summary>
        public virtual void CreateBuilding(TileBuildingId buildingType, int level)
        {
            var pars = new BuildingInfoDialog.PushParams(_tile, buildingType,
                        level, UpgradeDialogViewModeId.Upgrade, String.Empty);
            StateManager.PushState<BuildingInfoDialog>(pars);
        }

        public void ShowBuildingInfoDialog(TileBuildingId buildingType, int level)
        {
            var pars = new BuildingInfoDialog.PushParams(_tile, buildingType,
                        level, UpgradeDialogViewModeId.Info, String.Empty);
            StateManager.PushState<BuildingInfoDialog>(pars);
        }

        /// <summary>
        /// Buildings offered by the dialog, in display order. Subclasses can override this to offer
        /// a different set.
        /// </summary>
        protected virtual TileBuildingId[] GetAvailableBuildings()
        {
            return new TileBuildingId[]
            {
                TileBuildingId.Farm,
                TileBuildingId.Sawmill,
                TileBuildingId.Mine,
                TileBuildingId.Storage,
                TileBuildingId.Market,
                TileBuildingId.Barracks,
                TileBuildingId.Altar,
                TileBuildingId.Academy,
                TileBuildingId.Blacksmith,
                TileBuildingId.Embassy,
                TileBuildingId.Garrison,
                TileBuildingId.Watchtower
            };
        }

        protected sealed override string GetLevelName()
        {
            return "CreateBuildingDialog";
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            _analyticsGameEvents.LogScreenToGoogleAnalytics("Build_screen");

            // Arguments are matched by type in any order. A later argument of the same type
            // replaces an earlier one.
            foreach (var arg in args) {
                if (arg is GameInfo) {
                    _gameInfo = arg as GameInfo;
                } else if (arg is IGameCommands) {
                    _gameCommands = arg as IGameCommands;
                } else if (arg is TileInfo) {
                    _tile = arg as TileInfo;
                }
            }

            if (_gameCommands == null || _gameInfo == null || _tile == null) {
                throw new Exception("GameInfo, TileInfo and IGameCommands are expected as state arguments");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            // Removing a handler that was never added is a no-op for C# events, so this works even
            // if the level never loaded.
            _gameInfo.Map.ObjectChanged -= OnTileChanged;
            _gameInfo = null;
            _gameCommands = null;
            _tile = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _levelBehaviour = ContentManager.GetComponent<CreateBuildingDialogBehaviour>();
            _levelBehaviour.Initialize(_gameInfo, _tile, GetAvailableBuildings());
            // Subscribed after Initialize, so OnTileChanged never runs before the dialog exists.
            _gameInfo.Map.ObjectChanged += OnTileChanged;
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);

            // Checked on each activation, including on return from the info dialog. A tile that
            // now holds a building closes this dialog.
            if (_tile != null && _tile.Building != null) {
                Exit();
            }
        }

        private void OnTileChanged(object sender, RemoteObjectEventArgs<TileInfo> e)
        {
            // Reacts only to changes of this tile, and only when its owner is no longer the
            // current player.
            if (_tile != null && _tile.Id == e.Object.Id && e.Object.UserId != _gameInfo.Player.Id)
            {
                Exit();
            }
        }
    } 
}
