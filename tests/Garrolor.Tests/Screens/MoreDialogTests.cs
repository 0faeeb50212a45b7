/*
 * Starts the app against a game server, runs it into the realm map's controller and checks dialogs
 * opened from the map. These are the tile info, a posted map sign, the level-up dialog, the defeat
 * dialog's two buttons, and a building removed after it is placed. The map state and its
 * controller live in static fields that StartInMap sets and the other helpers read, so each test
 * calls StartInMap first, directly or through Defeat. Until waits on the map's state manager for a
 * dialog state and returns its view; Field and Tap reach the views' private fields by reflection.
 * Server-side changes come through ChangePlayer or Push while the app runs.
 */
using System.Reflection;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Garrolor.Tests.Screens
{
    // More dialogs of the realm map from the start: tile info, map signs, level-up, defeat; a building the server refuses.
    public class MoreDialogTests
    {
        /// <summary>
        /// Set by StartInMap; Until, Select and TileView read them, so they hold the last map
        /// started.
        /// </summary>
        private static GameMapState _map;
        private static GameMapController _controller;

        private static GameInfo Game => GameInfo.Instance;

        /// <summary>
        /// Resolved from the map's dependency container and cast to its concrete type, so the tests
        /// can call its click handlers.
        /// </summary>
        private static GameUiController_TileView TileView => (GameUiController_TileView)_map.DependencyContainer.Resolve<IGameUi>().TileView;

        private static void StartInMap(GameServerHost server)
        {
            _map = StartTests.StartUntil<GameMapState>(server);
            // After the map state is active, the controller substate is waited for separately
            // before it is cast.
            TestApp.RunUntil(() => _map.SubstateManager.ActiveState is GameMapController, 10);
            _controller = (GameMapController)_map.SubstateManager.ActiveState;
            UnityPlayer.Run(0.1);
        }

        private static TileInfo Select(int x, int y)
        {
            // Taps the tile through the map controller and runs a tenth of a second so the tap is
            // handled. Then it returns the tile as the client's map holds it.
            Views.MapViewTests.TapTile(_controller, new TileId(x, y));
            UnityPlayer.Run(0.1);
            return Game.Map.GetValue(new TileId(x, y));
        }

        // Runs until the active state is T; returns its view V.
        private static V Until<T, V>() where T : class, IAppState where V : Component
        {
            // The dialog state must be both the active state and active; a further tenth of a
            // second runs before its view is taken.
            TestApp.RunUntil(() => _map.StateManager.ActiveState is T && _map.StateManager.ActiveState.IsActive, 10);
            UnityPlayer.Run(0.1);
            return ((UnityAppStateBase)_map.StateManager.ActiveState).ContentManager.GetComponent<V>();
        }

        // A field the scene wires (private in the view).
        private static T Field<T>(object view, string name)
        {
            // Only non-public instance fields are found; for a wrong name GetField returns null
            // and the GetValue call throws.
            return (T)view.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
        }

        private static void Tap(object view, string button)
        {
            TileMenuTests.Tap(Field<Button>(view, button));
        }

        [Fact]
        public void TheTileMenusInfoButtonOpensTheTilesInfo()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server);
                // The assertions below expect tile 13,8 to be a forest.
                TileInfo tile = Select(13, 8);

                TileView.OnTileInfoClicked();
                var view = Until<TileInfoDialogState, TileInfoDialogBehaviour>();

                var ui = Field<TileInfoDialogBehaviour.TileInfoDialogUiData>(view, "_uiData");
                // The expected coordinates are the tile position's own ToString, so both sides use
                // the same format.
                Assert.Equal(tile.Position.ToString(), ui.TileCoordinatesText.text);
                Assert.Equal(MessageHelpers.GetLocalizedTileName(TileTypeId.Forest), ui.TileNameText.text);
            }
        }

        [Fact]
        public void AMapSignIsPostedOnANeutralTileFromItsTileView()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server);
                var position = new TileId(12, 10);
                // a pinch zooming in on the tile (its ray's hit; Physics.Raycast finds nothing here)
                typeof(GameMapControllerBase).GetMethod("OnTileZoom", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(_controller, new object[] { _controller.View.GetView(position) });
                TestApp.RunUntil(() => _map.SubstateManager.ActiveState is GameTileController);

                // the map-sign button, once the camera has flown to the tile (its menu shows)
                TestApp.RunUntil(() => _map.DependencyContainer.Resolve<IGameUi>().SubtileView.Visible);
                TileMenuTests.Tap(Field<GameObject>(TileView, "_mapSignsButton").GetComponent<Button>(), TileView.OnMapSignsClicked);
                var view = Until<MapSignsDialogState, MapSignsDialogBehaviour>();
                // The input's text is set directly, so the post sends it without any typing.
                Field<InputField>(view, "_textInput").text = "Here be dragons";
                TileMenuTests.Tap(Field<Button>(view, "_sendButton"), view.OnPostClicked);

                // The sign arrives from the server; until then SelectOne yields null, which the ?.
                // turns into a false check rather than an exception.
                TestApp.RunUntil(() => Game.Map.MapSigns.SelectOne(position)?.Text == "Here be dragons");
            }
        }

        [Fact]
        public void ANewLevelOfThePlayerShowsTheLevelUpDialog()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server);
                // The server raises the player's level while the map is open, and that change
                // brings up the level-up dialog.
                server.ChangePlayer(p => p.Level = new LevelInfo { Level = 4, Xp = 10, LevelXp = 400 });

                var view = Until<UserLevelUpDialog, UserLevelUpBehaviour>();
                Assert.Equal("3", Field<Text>(view, "_levelText").text);
                // its continue, shown once the new level's animation has played, returns to a map that takes taps
                Tap(view, "_continueButton");
                // The map state itself being active again means the dialog has closed.
                TestApp.RunUntil(() => _map.StateManager.ActiveState == (IAppState)_map);
                Views.MapViewTests.TapTileForItsMenu(_map, new TileId(8, 9));
                // The tile's menu being visible shows that the map takes taps after the dialog.
                Assert.True(_map.DependencyContainer.Resolve<IGameUi>().SubtileView.Visible);
            }
        }

        // The defeat dialog as an attack by bandits queues it: Menu goes to the main menu, Reset resets the game first.
        private static DisconnectDialogBehaviour Defeat(GameServerHost server)
        {
            // The player's state is set to Normal and then to AttackedByBandits, in that order,
            // before the dialog is awaited.
            StartInMap(server);
            server.ChangePlayer(p => p.State = UserStateId.Normal);
            server.ChangePlayer(p => p.State = UserStateId.AttackedByBandits);
            return Until<DisconnectDialogState, DisconnectDialogBehaviour>();
        }

        [Fact]
        public void TheDefeatDialogsMenuGoesToTheMainMenu()
        {
            using (GameServerHost server = TestServer.Start())
            {
                Tap(Defeat(server), "_menuButton");
                TestApp.RunUntil(() => _map.StateManager.ActiveState is MainMenuState);
            }
        }

        [Fact]
        public void TheDefeatDialogsResetLeavesTheWorldForTheMainMenu()
        {
            using (GameServerHost server = TestServer.Start())
            {
                Tap(Defeat(server), "_resetButton");
                var states = _map.StateManager;
                // The wait is 20 seconds rather than Until's 10, and it also needs the menu's
                // world selection page.
                TestApp.RunUntil(() => states.ActiveState is MainMenuState menu && menu.SubstateManager.ActiveState is GarrolorWorldSelectionSubstate, 20);
            }
        }

        [Fact]
        public void ABuildingTheServerRefusesIsTakenBackFromItsTile()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server);
                // the farm is gone on this client only (its removal came, the server still has it)
                server.Push("TileBuildingsRemoved", "{\"buildings\":[2]}");
                // The tile is read once and its HasBuilding is polled, so the wait follows this
                // TileInfo object.
                TileInfo tile = Game.Map.GetValue(new TileId(11, 10));
                TestApp.RunUntil(() => !tile.HasBuilding);

                Select(11, 10);
                TileMenuTests.Tap(_map, SubtileButtonId.BuildMenuSwitch);
                // The farm's click area comes from the building dialog; its tap goes through the
                // row's OnButtonClicked, and the building info's confirm then places it.
                Button farm = Until<CreateBuildingDialogState, CreateBuildingDialogBehaviour>().GetClickAreaForBuilding(TileBuildingId.Farm);
                TileMenuTests.Tap(farm, farm.GetComponentInParent<CreateBuildingContentElementBehaviour>().OnButtonClicked);
                TileMenuTests.Tap(Until<BuildingInfoDialog, BuildingInfoDialogBehaviour>().ConfirmButton);

                // Right after the confirm the tile already holds the building; the following wait
                // needs both the building and its task to be gone.
                Assert.True(tile.HasBuilding);
                TestApp.RunUntil(() => !tile.HasBuilding && !tile.IsTaskAssigned);
            }
        }
    }
}
