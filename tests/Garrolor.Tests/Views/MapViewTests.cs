using System.Linq;
using System.Reflection;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Screens;
using Garrolor.Tests.Server;
using UnityEngine;
using Xunit;

namespace Garrolor.Tests.Views
{
    // The realm map's views as GameMapState creates them from the start: tiles for the camera, groups and routes.
    public class MapViewTests
    {
        private static GameMapController StartMap(GameServerHost server)
        {
            GameMapState map = StartTests.StartUntil<GameMapState>(server);
            TestApp.RunUntil(() => map.SubstateManager.ActiveState is GameMapController, 10);
            UnityPlayer.Run(0.2);
            return (GameMapController)map.SubstateManager.ActiveState;
        }

        // What the controller does when a tap's ray hits the tile's view (Physics.Raycast finds nothing here).
        private static void TapTile(GameMapController controller, TileId tile)
        {
            IGarrolorTileView view = controller.View.GetView(tile);
            Assert.NotNull(view);
            typeof(GameMapControllerBase).GetMethod("OnTileTap", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(controller, new object[] { view });
        }

        [Fact]
        public void TheMapShowsTheTilesInTheCamerasViewAndFollowsAScroll()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameMapController controller = StartMap(server);
                IGarrolorMapView map = controller.View;
                TileId capital = GameInfo.Instance.Player.Realm.CapitalPosition;
                int shown = map.Count();

                Assert.InRange(shown, 20, 400);
                Assert.NotNull(map.GetView(capital));
                Assert.Equal(capital, map.GetView(capital).Model.Position);

                TileId[] before = map.Select(v => v.Model.Position).ToArray();
                var far = new TileId(capital.X - 8, capital.Y - 7);
                Assert.Null(map.GetView(far));
                controller.FocuseOnTile(far, 0.1f);

                TestApp.RunUntil(() => map.GetView(far) != null);
                Assert.Contains(before, tile => map.GetView(tile) == null);
                Assert.InRange(map.Count(), shown / 2, shown * 2);
            }
        }

        [Fact]
        public void ASelectedGroupSentToATappedTileGetsItsRouteOnTheMap()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameMapController controller = StartMap(server);
                GameInfo game = GameInfo.Instance;
                UnitGroup group = game.UnitManager.Groups.First(g => g.Id == 2);
                IUnitMapViewManager groups = (IUnitMapViewManager)typeof(GameController)
                    .GetField("_unitGroupManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);

                controller.FocuseOnTile(group.Position, 0.1f);
                UnityPlayer.Run(0.3);
                Assert.Equal(group.Position, groups.GetView(group.Id).MapPosition);
                TapTile(controller, group.Position);
                Assert.Equal(group.Id, groups.SelectedGroupId);
                var target = new TileId(group.Position.X + 2, group.Position.Y + 1);
                TapTile(controller, target);
                Assert.True(groups.RouteView.IsPreview);
                TapTile(controller, target); // a second tap on the route's end sends the group
                TestApp.RunUntil(() => game.TaskManager.Routes.Any(r => r.Id > 0 && r.Group == group), 10);

                UnitRoute route = game.TaskManager.Routes.First(r => r.Group == group);
                Assert.Equal(target, route.EndTile);
                Assert.Same(route, groups.RouteView.Model);
            }
        }
    }
}
