/*
 * Confirmation popup for removing the building on a tile. If the building has a construction task,
 * the dialog offers to cancel it; otherwise it offers to destroy the building. OnLevelLoaded works
 * out the returned resources and splits them into received and lost lists, which the base class
 * displays. Update keeps the confirm button in step with the task state. Handlers subscribed in
 * OnPush and removed in OnPop close the dialog when the task or the building disappears.
 * Confirming sends the matching tile command and raises the static ButtonDestroyClickEvent.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;

namespace Garrolor.Game
{
    public class CancelOrDestroyBuildingDialog : CancelOrDestroyDialog
    {
        /// <summary>
        /// Static, so it fires from any instance; it is raised only after a cancel or destroy
        /// command was sent for an existing building.
        /// </summary>
        public static event Action ButtonDestroyClickEvent;

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Subscribed here and unsubscribed in OnPop, so the dialog exits if its task or
            // building is removed while it is open.
            GameInfo.TaskManager.TileBuildingTasks.ObjectRemoved += OnTileBuildingTaskRemoved;
            GameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
        }

        protected override void OnPop()
        {
            GameInfo.TaskManager.TileBuildingTasks.ObjectRemoved -= OnTileBuildingTaskRemoved;
            GameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;

            base.OnPop();
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            TileInfo tile = Tile;
            CancelOrDestroyDialogBehaviour behaviour = StateBehaviour;
            ITileBuilding building = tile.Building;

            // The building may be gone by the time the view loads; in that case the dialog exits
            // instead of showing prices.
            if (building == null)
            {
                Exit();
                return;
            }

            // Cancel mode needs a construction task; any other task, or no task, means destroy
            // mode. When cancelling, the level priced is the task's level; otherwise it is the
            // building's current level.
            bool isCancelDialog = building.IsTaskAssigned && building.Task is TileBuildingConstruction;
            TileBuildingConstruction buildingTask = isCancelDialog ? building.Task as TileBuildingConstruction : null;
            int buildingLevel = buildingTask != null ? buildingTask.Level : building.Level;

            TileBuildingId id = building.Type;
            // True only when a Manor is being destroyed rather than having its construction
            // cancelled; in that case the manor's stored resources are added to what is returned.
            bool isManorCancel = id == TileBuildingId.Manor && !isCancelDialog;

            GameRules rules = GameInfo.Rules;
            RealmStatistics realmStat = GameInfo.RealmStats;

            ResourceArray manorCapacity = new ResourceArray();
            ResourceArray resourcesPriceToDestroy = isCancelDialog ? rules.GetBuildingCancelPrice(id, buildingLevel) : rules.GetBuildingDestroyPrice(id, buildingLevel);
            ResourceArray resources = resourcesPriceToDestroy;
            int freeSpace = realmStat.TotalStorageCapacity - realmStat.StorageFilling;

            if (isManorCancel)
            {
                manorCapacity = realmStat.GetStorage(tile.Position);
                resources += manorCapacity;
                // The removed manor's own capacity is subtracted and its stored amount is added
                // back. Example: total 1000, filling 600, manor capacity 300 and stored 200 give
                // 1000 - 300 - 600 + 200 = 300 free.
                freeSpace = realmStat.TotalStorageCapacity - rules.GetBuildingStorageCapacity(id, buildingLevel) - realmStat.StorageFilling + manorCapacity.SumOfStorageResources;
            }

            // Lost is the returned total minus what CalculateResourcesExcess reports for
            // freeSpace. Received is then the total minus lost minus the manor's stored resources,
            // so the manor's stored amount is taken out of the received list.
            ResourceArray lostResources = resources - resources.CalculateResourcesExcess(freeSpace);

            String confirmButtonText = isCancelDialog ? "buttons.cancel".Localized().ToUpper() : "buttons.destroy".Localized().ToUpper();
            String caption = isCancelDialog ? "destroy_building_confirm.cancel".Localized() : "destroy_building_confirm.destroy".Localized();

            behaviour.SetConfirmButtonText(confirmButtonText);
            behaviour.SetCaption(caption);

            SetResources(resources - lostResources - manorCapacity, lostResources);
        }

        protected override void OnConfirButtonClciked()
        {
            TileInfo tile = Tile;
            ITileBuilding building = tile.Building;

            if (building != null)
            {
                TileBuildingTask task = building.Task;

                // Re-reads the task at click time instead of using the mode chosen on load, so the
                // command matches the building's current state.
                if (task != null && task is TileBuildingConstruction)
                {
                    GameCommnads.Tiles.CancelBuilding(tile);
                }
                else
                {
                    GameCommnads.Tiles.DestroyBuilding(tile);
                }

                if (ButtonDestroyClickEvent != null)
                {
                    ButtonDestroyClickEvent();
                }
            }

            // Exits even when the building is already gone.
            Exit();
        }


        private void Update()
        {
            CancelOrDestroyDialogBehaviour behaviour = StateBehaviour;

            if (behaviour != null)
            {
                TileInfo tile = Tile;
                ITileBuilding building = tile.Building;
                // Changes the button only while a task exists; without a task its interactable
                // state is left as it was.
                if(building != null && building.IsTaskAssigned)
                {
                    behaviour.EnableConfirmButton(!building.Task.IsFinishedOrSuspended);
                }
            }
        }

        private void OnTileBuildingTaskRemoved(object sender, RemoteObjectEventArgs<TileBuildingConstruction> e)
        {
            TileInfo tile = Tile;
            ITileBuilding building = tile.Building;

            if (building != null && e.Object.Building.Id == building.Id)
            {
                Exit();
            }
        }

        private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            if (e.Object.Position == Tile.Position)
            {
                Exit();
            }
        }
    }
}
