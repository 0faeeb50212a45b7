/*
 * Drives the game client through a tile's menu against a test server that each test starts, some
 * with an edited world file. Each test enters the map and taps a tile, taps a menu button, waits
 * with Until for the dialog's state to become active, taps inside it, and then polls the tile's
 * model until the server's answer changes it. StartAndSelect sets the static _map, which
 * Tap(SubtileButtonId) and Until read, so it must run first in every test. All Tap overloads end
 * in the Button overload.
 */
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
        /// <summary>
        /// Static and reassigned by each StartAndSelect: the helpers below read it, so they work
        /// only after a test has selected a tile; before that it is null or still holds an earlier
        /// test's map.
        /// </summary>
        private static GameMapState _map;

        private static GameInfo Game => GameInfo.Instance;

        // Starts into the map and taps the tile at (x, y).
        private static TileInfo StartAndSelect(GameServerHost server, int x, int y)
        {
            GameMapController controller = Views.MapViewTests.StartMap(server);
            _map = Views.MapViewTests._map;
            Views.MapViewTests.TapTile(controller, new TileId(x, y));
            // The returned TileInfo is the map's own entry, so the tests poll its building, task
            // and road fields as server events change them.
            return Game.Map.GetValue(new TileId(x, y));
        }

        private static void Tap(SubtileButtonId button)
        {
            // Precondition: StartAndSelect has already run in this test.
            Tap(_map, button);
        }

        // A tap on the tile menu's button, once the menu is shown (while the map's controller takes taps).
        internal static void Tap(GameMapState map, SubtileButtonId button)
        {
            // Visible and GetButton are used through the concrete subtile view type, so the cast
            // is needed to wait for the menu and find its button.
            var menu = (GameUiController_SubtileView)map.DependencyContainer.Resolve<IGameUi>().SubtileView;
            // The menu is not necessarily shown right after the selecting tap, so the button is
            // looked up only once it is.
            TestApp.RunUntil(() => menu.Visible, 10);
            Tap(menu.GetButton(button));
        }

        // A user's tap on a button, once it is shown and interactable: its onClick, or the view's method the scene wires to it.
        internal static void Tap(UnityEngine.UI.Button button, System.Action wired = null)
        {
            // When wired is null, onClick is invoked and every listener it holds runs. Otherwise
            // only wired runs and onClick's listeners are skipped, which covers buttons whose
            // listener the scene would add.
            TestApp.RunUntil(() => button.gameObject.activeInHierarchy && button.interactable, 10);
            (wired ?? (() => button.onClick.Invoke()))();
        }

        // A tap on a button of a dialog's view: the button is the view's child named after its field.
        private static void Tap(IAppState dialog, string buttonField)
        {
            // The search covers every content object's descendants, inactive ones included through
            // the true argument, and takes the first whose name matches. If no such child exists,
            // First throws and the test fails.
            Tap(((UnityAppStateBase)dialog).ContentManager.Content.SelectMany(go => go.GetComponentsInChildren<Transform>(true))
                .First(t => t.name == buttonField).GetComponent<UnityEngine.UI.Button>());
        }

        private static T Until<T>() where T : class, IAppState
        {
            // Checks both that a T is the manager's active state and that it is IsActive. A
            // further 0.1 of player time then passes before the cast.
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
                // The farm's row is tapped through its element's OnButtonClicked, and
                // BuildingInfoDialog's confirm then sends the build.
                UnityEngine.UI.Button farm = create.ContentManager.GetComponent<CreateBuildingDialogBehaviour>().GetClickAreaForBuilding(TileBuildingId.Farm);
                Tap(farm, farm.GetComponentInParent<CreateBuildingContentElementBehaviour>().OnButtonClicked);
                Tap(Until<BuildingInfoDialog>().ContentManager.GetComponent<BuildingInfoDialogBehaviour>().ConfirmButton);

                // The construction task comes from the server's reply, so the test polls for it
                // instead of asserting right after the tap.
                TestApp.RunUntil(() => tile.HasBuilding && tile.Building.Task is TileBuildingConstruction);
                Assert.Equal(TileBuildingId.Farm, ((TileBuildingConstruction)tile.Building.Task).BuildingType);
            }
        }

        [Fact]
        public void AnUpgradeFromTheTileMenuIsUnderConstructionAndItsCancelEndsIt()
        {
            using (GameServerHost server = TestServer.Start())
            {
                TileInfo tile = StartAndSelect(server, 9, 10);

                Tap(SubtileButtonId.Upgrade);
                // The upgrade keeps the building's type (Barracks) and only adds a construction
                // task.
                Tap(Until<BuildingInfoDialog>().ContentManager.GetComponent<BuildingInfoDialogBehaviour>().ConfirmButton);
                TestApp.RunUntil(() => tile.Building.Task is TileBuildingConstruction);
                Assert.Equal(TileBuildingId.Barracks, tile.Building.Type);

                // Waits for the map to be active again after the dialog, so the Cancel tap goes to
                // the menu rather than to a closing dialog.
                Until<GameMapState>();
                Tap(SubtileButtonId.Cancel);
                Tap(Until<CancelOrDestroyBuildingDialog>(), "_confirmButton");
                TestApp.RunUntil(() => !tile.Building.IsTaskAssigned);
                // After the cancel removes the task, the level must still be 1.
                Assert.Equal(1, (int)tile.Building.Level);
            }
        }

        [Fact]
        public void TheMapTakesTileTapsAgainAfterADialogOverItCloses()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartAndSelect(server, 9, 10);
                Tap(SubtileButtonId.Info);
                Until<BuildingInfoDialog>().ContentManager.GetComponent<BuildingInfoDialogBehaviour>().OnClose();

                Until<GameMapState>();
                // TapTile needs the map's controller, which is the map state's active substate
                // here.
                Views.MapViewTests.TapTile((GameMapController)_map.SubstateManager.ActiveState, new TileId(11, 10));
                Tap(SubtileButtonId.Info);
                Until<BuildingInfoDialog>().ContentManager.GetComponent<BuildingInfoDialogBehaviour>().OnClose();
                Until<GameMapState>();
                Tap(SubtileButtonId.Upgrade);
                // The upgrade version of BuildingInfoDialog is told apart from the info version by
                // its visible ConfirmButton, which shows the second tile's menu was wired up again
                // after the two closed dialogs.
                Assert.True(Until<BuildingInfoDialog>().ContentManager.GetComponent<BuildingInfoDialogBehaviour>().ConfirmButton.gameObject.activeInHierarchy, "the upgrade dialog, not the info");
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
                // Confirmed through the dialog's child named _confirmButton; the test passes once
                // the tile no longer has a building.
                TestApp.RunUntil(() => !tile.HasBuilding);
            }
        }

        [Fact]
        public void AGarrisonWithUnitsInsideIsNotDestroyedButExplainedInAMessageBox()
        {
            // Two groups stand at (9, 9), one Idle and one InGarrison, so the garrison there holds
            // units when Destroy is tapped.
            using (GameServerHost server = Views.MapViewTests.StartWorld("\"position\": {\"x\": 9, \"y\": 9}, \"status\": \"Idle\"", "\"position\": {\"x\": 9, \"y\": 9}, \"status\": \"InGarrison\""))
            {
                TileInfo tile = StartAndSelect(server, 9, 9);

                Tap(SubtileButtonId.Destroy);
                Until<MessageBoxState>();
                // Destroy opens a MessageBoxState instead of the confirm dialog, and the building
                // stays.
                Assert.True(tile.HasBuilding);
            }
        }

        [Fact]
        public void RoadsUpgradedFromTheTileMenuAreUnderConstructionTheirCancelEndsThemAndTheyAreDestroyed()
        {
            // The world text is edited by a plain string replace that gives the (11, 9) tile
            // roadLevel 1, so the roads menu has a road to upgrade.
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world.Replace("{\"position\": {\"x\": 11, \"y\": 9}, \"userId\": 1}", "{\"position\": {\"x\": 11, \"y\": 9}, \"userId\": 1, \"roadLevel\": 1}"))))
            {
                TileInfo tile = StartAndSelect(server, 11, 9);

                Tap(SubtileButtonId.UpgradeRoadsMenuSwitch);
                var roads = Until<UpgradeRoadsDialogState>().ContentManager.GetComponent<UpgradeRoadDialogBehaviour>();
                Tap(ArmyDialogTests.Field<UnityEngine.UI.Button>(roads, "_upgradeButton"), roads.OnUpgradeButtonClicked);
                TestApp.RunUntil(() => tile.Task is TileRoadsConstruction);

                Until<GameMapState>();
                Tap(SubtileButtonId.Cancel);
                Tap(Until<CancelOrDestroyRoadDialog>(), "_confirmButton");
                TestApp.RunUntil(() => !tile.IsTaskAssigned);
                // (the stand-in pushes the upgrade's and the cancel's events a little later: they pass before the next dialog)
                UnityPlayer.Run(2 * GameServerHost.EventDelay.TotalSeconds + 0.2);

                // upgraded again and boosted: the tile of the boost's event has the new level
                Until<GameMapState>();
                Tap(SubtileButtonId.UpgradeRoadsMenuSwitch);
                roads = Until<UpgradeRoadsDialogState>().ContentManager.GetComponent<UpgradeRoadDialogBehaviour>();
                Tap(ArmyDialogTests.Field<UnityEngine.UI.Button>(roads, "_upgradeButton"), roads.OnUpgradeButtonClicked);
                // Boost is tapped only once the task is also initialized. Level 2 follows from the
                // starting level 1, since the first upgrade was cancelled, upgraded once and
                // boosted.
                TestApp.RunUntil(() => tile.Task is TileRoadsConstruction && tile.Task.IsInitialized);
                Until<GameMapState>();
                Tap(SubtileButtonId.Boost);
                TestApp.RunUntil(() => tile.RoadsLevel == 2);

                Until<GameMapState>();
                Tap(SubtileButtonId.UpgradeRoadsMenuSwitch);
                roads = Until<UpgradeRoadsDialogState>().ContentManager.GetComponent<UpgradeRoadDialogBehaviour>();
                Tap(ArmyDialogTests.Field<UnityEngine.UI.Button>(roads, "_destroyButton"), roads.OnDestroyButtonClick);
                Tap(Until<CancelOrDestroyRoadDialog>(), "_confirmButton");
                // Destroy goes from the roads dialog's _destroyButton through a second
                // CancelOrDestroyRoadDialog; level 0 means no road is left.
                TestApp.RunUntil(() => tile.RoadsLevel == 0);
                Until<GameMapState>();
            }
        }

        [Fact]
        public void AFarmsProducedResourceIsChosenAndItsStoredResourceCollectedFromTheTileMenu()
        {
            // The storage at (11, 10) starts with 300 Bread, so the wait for 5300 after collecting
            // means the realm held 5000 before it, and the storage must end empty.
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world.Replace("\"storage\": []", "\"storage\": [{\"position\": {\"x\": 11, \"y\": 10}, \"resources\": {\"Bread\": 300}}]"))))
            {
                TileInfo tile = StartAndSelect(server, 11, 10);

                Tap(SubtileButtonId.SwitchIncome);
                // the tile's deposits: bread (the farm's schema 0, stored) and meat (schema 1)
                var contents = ArmyDialogTests.Field<ChooseResourceContentBehaviour[]>(Until<ChooseResourceState>().ContentManager.GetComponent<ChooseResourceDialogBehaviour>(), "_resourcesToChoose");
                Tap(contents[1].ChooseButton, contents[1].OnChooseButtonClicked);
                // Choosing element 1 moves the farm's income to schema index 1.
                TestApp.RunUntil(() => tile.Building.IncomeSchemaIndex == 1);

                Tap(ArmyDialogTests.Field<UnityEngine.UI.Button>(contents[0], "_collectButton"), contents[0].OnCollectButtonClicked);
                TestApp.RunUntil(() => Game.RealmStats.Resources[ResourceTypeId.Bread] == 5300);
                Assert.True(Game.RealmStats.GetStorage(tile.Position).IsEmpty);
            }
        }

        [Fact]
        public void BoostingWithTooFewBoostersOpensTheStore()
        {
            // Hexanite is set to 0 in the world file.
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world.Replace("\"Hexanite\": 500", "\"Hexanite\": 0"))))
            {
                TileInfo tile = StartAndSelect(server, 11, 10);
                Tap(SubtileButtonId.Upgrade);
                Tap(Until<BuildingInfoDialog>().ContentManager.GetComponent<BuildingInfoDialogBehaviour>().ConfirmButton);
                TestApp.RunUntil(() => tile.Building.Task is TileBuildingConstruction && tile.Building.Task.IsInitialized);

                Until<GameMapState>();
                Tap(SubtileButtonId.Boost);
                // With too few boosters the Boost tap opens StoreState, and the upgrade task stays
                // assigned to the building.
                Until<StoreState>();
                Assert.True(tile.Building.IsTaskAssigned);
            }
        }
    }
}
