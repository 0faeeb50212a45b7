using System.Linq;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Xunit;

namespace Garrolor.Tests.Screens
{
    // The tile menu from the start: a tile selected as a tap's hit selects it, the menu's buttons, their dialogs and commands.
    public class TileMenuTests
    {
        private static GameMapState _map;
        private static IGameUi _ui;

        private static GameInfo Game => GameInfo.Instance;

        // Starts into the map and selects the tile at (x, y) as a tap on it would.
        private static TileInfo StartAndSelect(GameServerHost server, int x, int y)
        {
            IAppStateManager states = TestApp.Start(serverUrl: server.MainUrl).StateManager;
            TestApp.RunUntil(() => states.ActiveState is GameMapState && ((GameMapState)states.ActiveState).SubstateManager.ActiveState is GameMapController && states.ActiveState.IsActive, 20);
            _map = (GameMapState)states.ActiveState;
            _ui = _map.DependencyContainer.Resolve<IGameUi>();
            TileInfo tile = Game.Map.GetValue(new TileId(x, y));
            ((GameMapController)_map.SubstateManager.ActiveState).SelectTile(tile);
            UnityPlayer.Run(0.1);
            return tile;
        }

        private static void Tap(SubtileButtonId button)
        {
            ((GameUiController_SubtileView)_ui.SubtileView).GetButton(button).onClick.Invoke();
        }

        // A tap on a button of a dialog's view: the button is the view's child named after its field.
        private static void Tap(IAppState dialog, string buttonField)
        {
            ((UnityAppStateBase)dialog).ContentManager.Content.SelectMany(go => go.GetComponentsInChildren<Transform>(true))
                .First(t => t.name == buttonField).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        private static T Until<T>() where T : class, IAppState
        {
            TestApp.RunUntil(() => _map.StateManager.ActiveState is T && _map.StateManager.ActiveState.IsActive, 10);
            UnityPlayer.Run(0.1);
            return (T)_map.StateManager.ActiveState;
        }

        [Fact]
        public void ABuildingChosenFromTheTileMenuIsBuiltAndUnderConstruction()
        {
            using (GameServerHost server = TestServer.Start())
            {
                TileInfo tile = StartAndSelect(server, 11, 9);

                Tap(SubtileButtonId.BuildMenuSwitch);
                var create = Until<CreateBuildingDialogState>();
                create.ContentManager.GetComponent<CreateBuildingDialogBehaviour>().GetClickAreaForBuilding(TileBuildingId.Sawmill)
                    .GetComponentInParent<CreateBuildingContentElementBehaviour>().OnButtonClicked();
                var info = Until<BuildingInfoDialog>();
                info.ContentManager.GetComponent<BuildingInfoDialogBehaviour>().ConfirmButton.onClick.Invoke();

                TestApp.RunUntil(() => tile.HasBuilding && tile.Building.Task is TileBuildingConstruction);
                Assert.Equal(TileBuildingId.Sawmill, ((TileBuildingConstruction)tile.Building.Task).BuildingType);
            }
        }

        [Fact]
        public void AnUpgradeFromTheTileMenuIsUnderConstructionAndItsCancelEndsIt()
        {
            using (GameServerHost server = TestServer.Start())
            {
                TileInfo tile = StartAndSelect(server, 11, 10);

                Tap(SubtileButtonId.Upgrade);
                Until<BuildingInfoDialog>().ContentManager.GetComponent<BuildingInfoDialogBehaviour>().ConfirmButton.onClick.Invoke();
                TestApp.RunUntil(() => tile.Building.Task is TileBuildingConstruction);
                Assert.Equal(TileBuildingId.Farm, tile.Building.Type);

                Until<GameMapState>();
                Tap(SubtileButtonId.Cancel);
                Tap(Until<CancelOrDestroyBuildingDialog>(), "_confirmButton");
                TestApp.RunUntil(() => !tile.Building.IsTaskAssigned);
                Assert.Equal(1, (int)tile.Building.Level);
            }
        }

        [Fact]
        public void ABuildingDestroyedFromTheTileMenuLeavesItsTile()
        {
            using (GameServerHost server = TestServer.Start())
            {
                TileInfo tile = StartAndSelect(server, 11, 10);

                Tap(SubtileButtonId.Destroy);
                Tap(Until<CancelOrDestroyBuildingDialog>(), "_confirmButton");
                TestApp.RunUntil(() => !tile.HasBuilding);
            }
        }

        [Fact]
        public void AGarrisonWithUnitsInsideIsNotDestroyedButExplainedInAMessageBox()
        {
            using (GameServerHost server = Views.MapViewTests.StartWorld("\"position\": {\"x\": 9, \"y\": 9}, \"status\": \"Idle\"", "\"position\": {\"x\": 9, \"y\": 9}, \"status\": \"InGarrison\""))
            {
                TileInfo tile = StartAndSelect(server, 9, 9);

                Tap(SubtileButtonId.Destroy);
                Until<MessageBoxState>();
                Assert.True(tile.HasBuilding);
            }
        }

        [Fact]
        public void RoadsUpgradedFromTheTileMenuAreUnderConstructionTheirCancelEndsThemAndTheyAreDestroyed()
        {
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world.Replace("{\"position\": {\"x\": 11, \"y\": 9}, \"userId\": 1}", "{\"position\": {\"x\": 11, \"y\": 9}, \"userId\": 1, \"roadLevel\": 1}"))))
            {
                TileInfo tile = StartAndSelect(server, 11, 9);

                Tap(SubtileButtonId.UpgradeRoadsMenuSwitch);
                Until<UpgradeRoadsDialogState>().ContentManager.GetComponent<UpgradeRoadDialogBehaviour>().OnUpgradeButtonClicked();
                TestApp.RunUntil(() => tile.Task is TileRoadsConstruction);

                Until<GameMapState>();
                Tap(SubtileButtonId.Cancel);
                Tap(Until<CancelOrDestroyRoadDialog>(), "_confirmButton");
                TestApp.RunUntil(() => !tile.IsTaskAssigned);
                // (the stand-in pushes the upgrade's and the cancel's events a little later: they pass before the next dialog)
                UnityPlayer.Run(2 * GameServerHost.EventDelay.TotalSeconds + 0.2);

                Until<GameMapState>();
                Tap(SubtileButtonId.UpgradeRoadsMenuSwitch);
                Until<UpgradeRoadsDialogState>().ContentManager.GetComponent<UpgradeRoadDialogBehaviour>().OnDestroyButtonClick();
                Tap(Until<CancelOrDestroyRoadDialog>(), "_confirmButton");
                TestApp.RunUntil(() => tile.RoadsLevel == 0);
                Until<GameMapState>();
            }
        }

        [Fact]
        public void AFarmsProducedResourceIsChosenAndItsStoredResourceCollectedFromTheTileMenu()
        {
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world.Replace("\"storage\": []", "\"storage\": [{\"position\": {\"x\": 11, \"y\": 10}, \"resources\": {\"Wood\": 300}}]"))))
            {
                TileInfo tile = StartAndSelect(server, 11, 10);

                Tap(SubtileButtonId.SwitchIncome);
                var dialog = Until<ChooseResourceState>().ContentManager.GetComponent<ChooseResourceDialogBehaviour>();
                dialog.OnChooseButtonClicked(1);
                TestApp.RunUntil(() => tile.Building.IncomeSchemaIndex == 1);

                dialog.OnCollectButtonClicked(ResourceTypeId.Wood);
                TestApp.RunUntil(() => Game.RealmStats.Resources[ResourceTypeId.Wood] == 5300);
                Assert.True(Game.RealmStats.GetStorage(tile.Position).IsEmpty);
            }
        }

        [Fact]
        public void BoostingWithTooFewBoostersOpensTheStore()
        {
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world.Replace("\"Hexanite\": 500", "\"Hexanite\": 0"))))
            {
                TileInfo tile = StartAndSelect(server, 11, 10);
                Tap(SubtileButtonId.Upgrade);
                Until<BuildingInfoDialog>().ContentManager.GetComponent<BuildingInfoDialogBehaviour>().ConfirmButton.onClick.Invoke();
                TestApp.RunUntil(() => tile.Building.Task is TileBuildingConstruction && tile.Building.Task.IsInitialized);

                Until<GameMapState>();
                Tap(SubtileButtonId.Boost);
                Until<StoreState>();
                Assert.True(tile.Building.IsTaskAssigned);
            }
        }
    }
}
