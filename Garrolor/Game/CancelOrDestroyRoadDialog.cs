/*
 * Confirmation popup for the roads on a tile: when the tile has a task, the dialog cancels the
 * road construction; otherwise it destroys the roads. Besides the TileInfo read by the base class,
 * the push arguments can carry a state Type and an object[] of its arguments. These are pushed
 * again when the dialog is closed without confirming. The dialog computes received and lost
 * resources from free storage and keeps the confirm button in step with the task in Update. It
 * exits when the road task is removed or the tile passes to another player.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;

namespace Garrolor.Game
{
    public class CancelOrDestroyRoadDialog : CancelOrDestroyDialog
    {
        private Type _parentStateType;
        private object[] _parentStateParams;

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // An object[] element is taken as the parent's arguments; a TileInfo element is read
            // by the base class instead.
            foreach (object arg in args)
            {
                if (arg is Type)
                {
                    _parentStateType = arg as Type;
                }
                else if (arg is object[])
                {
                    _parentStateParams = arg as object[];
                }
            }

            GameInfo.TaskManager.TileRoadTasks.ObjectRemoved += OnTileRoadTaskRemoved;
            GameInfo.Map.ObjectChanged += OnTileChanged;
        }

        protected override void OnPop()
        {
            GameInfo.Map.ObjectChanged -= OnTileChanged;
            GameInfo.TaskManager.TileRoadTasks.ObjectRemoved -= OnTileRoadTaskRemoved;

            base.OnPop();
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            TileInfo tile = Tile;
            bool isCancelDialog = tile.IsTaskAssigned;
            GameRules rules = GameInfo.Rules;
            RealmStatistics realmStat = GameInfo.RealmStats;

            // Cancel mode prices by the level of the tile's task, read as TileRoadsConstruction;
            // destroy mode uses the tile's current road level.
            ResourceArray resourcesPriceToDestroy = isCancelDialog ? rules.GetRoadsCancelPrice((tile.Task as TileRoadsConstruction).Level) : rules.GetRoadsDestroyPrice(tile.RoadsLevel);
            // Free space here is simply total capacity minus filling, with no manor adjustment;
            // received is the price minus lost.
            ResourceArray lostResources = resourcesPriceToDestroy - resourcesPriceToDestroy.CalculateResourcesExcess(realmStat.TotalStorageCapacity - realmStat.StorageFilling);

            CancelOrDestroyDialogBehaviour behaviour = StateBehaviour;

            String confirmButtonText = isCancelDialog ? "buttons.cancel".Localized().ToUpper() : "buttons.destroy".Localized().ToUpper();
            String caption = isCancelDialog ? "destroy_building_confirm.cancel".Localized() : "destroy_roads_confirm.text".Localized();

            behaviour.SetConfirmButtonText(confirmButtonText);
            behaviour.SetCaption(caption);

            SetResources(resourcesPriceToDestroy - lostResources, lostResources);
        }

        protected override void OnConfirButtonClciked()
        {
            TileInfo tile = Tile;
            // The mode is re-read at click time from whether the tile currently has a task.
            if (tile.IsTaskAssigned)
            {
                GameCommnads.Tiles.CancelRoads(tile);
            }
            else
            {
                GameCommnads.Tiles.DestroyRoads(tile);
            }
            
            Exit();
        }

        /// <summary>
        /// The base exits first, then the parent state is pushed, but only when both the type and
        /// its arguments were supplied.
        /// </summary>
        protected override void OnCloseButtonClicked()
        {
            base.OnCloseButtonClicked();

            if (_parentStateType != null && _parentStateParams != null)
            {
                StateManager.PushState(_parentStateType, _parentStateParams);
            }
        }

        private void Update()
        {
            CancelOrDestroyDialogBehaviour behaviour = StateBehaviour;

            if (behaviour != null)
            {
                TileInfo tile = Tile;
                if (tile != null && tile.IsTaskAssigned)
                {
                    behaviour.EnableConfirmButton(!tile.Task.IsFinishedOrSuspended);
                }
            }
        }

        private void OnTileRoadTaskRemoved(object sender, RemoteObjectEventArgs<TileRoadsConstruction> e)
        {
            TileInfo tile = Tile;

            if(tile != null && e.Object.Tile.Id == tile.Id)
            {
                Exit();
            }
        }

        private void OnTileChanged(object sender, RemoteObjectEventArgs<TileInfo> e)
        {
            TileInfo tile = Tile;

            // Exits when this tile is changed so that it belongs to a user other than the current
            // player.
            if (tile != null && e.Object.Id == tile.Id && e.Object.UserId != GameInfo.Player.Id)
            {
                Exit();
            }
        }
    }
}
