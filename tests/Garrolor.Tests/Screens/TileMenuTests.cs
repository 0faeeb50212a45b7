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
            // the map's camera (the GameMap scene's own camera comes with the map's tile views)
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            Object.DontDestroyOnLoad(camera);
            TestApp.RunUntil(() => states.ActiveState is GameMapState && ((GameMapState)states.ActiveState).SubstateManager.ActiveState is GameMapController, 20);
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
    }
}
