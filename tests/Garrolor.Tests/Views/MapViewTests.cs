/*
 * Tests the realm map by starting a test game server, sometimes with its world file edited by
 * plain text replacement, walking the app to the map state and then driving the map controller
 * directly. Taps, drags and server pushes are all simulated: taps and the pan call private
 * handlers through reflection, and pushes are JSON strings built by hand from the client's own
 * task, group and building objects. Each test calls StartMap first, because it stores the map
 * state in the static field that later helpers and assertions read. Private fields and methods are
 * found by name at run time, so renaming them breaks these tests only when they run.
 */
using System.Linq;
using System.Reflection;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Screens;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Xunit;

namespace Garrolor.Tests.Views
{
    // The realm map's views as GameMapState creates them from the start: tiles for the camera, groups and routes.
    public class MapViewTests
    {
        /// <summary>
        /// Static, so it is shared by every test in the class and holds only the map state of the
        /// most recent StartMap call.
        /// </summary>
        internal static GameMapState _map;

        internal static GameMapController StartMap(GameServerHost server)
        {
            // Waits for the map state itself, then for its substate manager to switch to the
            // controller (with a limit of 10), then runs the player 0.2 more so the first tile
            // views are built before the controller is returned.
            GameMapState map = _map = StartTests.StartUntil<GameMapState>(server);
            TestApp.RunUntil(() => map.SubstateManager.ActiveState is GameMapController, 10);
            UnityPlayer.Run(0.2);
            return (GameMapController)map.SubstateManager.ActiveState;
        }

        // The stand-in with lines of the world file changed (each line followed by its change).
        internal static GameServerHost StartWorld(params string[] linesAndChanges)
        {
            return TestServer.Start(TestServer.WorldFile(world =>
            {
                // Entries come in pairs: index i is the exact text to find and i + 1 its
                // replacement, so the argument count must be even. Replace changes every
                // occurrence, and text that is not found leaves the world unchanged without any
                // error.
                for (int i = 0; i < linesAndChanges.Length; i += 2)
                {
                    world = world.Replace(linesAndChanges[i], linesAndChanges[i + 1]);
                }
                return world;
            }));
        }

        // What the controller does when a tap's ray hits the tile's view (Physics.Raycast finds nothing here), once it takes taps.
        internal static void TapTile(GameMapController controller, TileId tile)
        {
            // The view must already exist, so the tile has to lie in the area the map currently
            // shows; a tile outside it fails the NotNull assertion, not the tap.
            TestApp.RunUntil(() => controller.IsActive, 10);
            IGarrolorTileView view = controller.View.GetView(tile);
            Assert.NotNull(view);
            // OnTileTap is a non-public instance method declared on GameMapControllerBase, and it
            // takes the tile view as its only argument.
            typeof(GameMapControllerBase).GetMethod("OnTileTap", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(controller, new object[] { view });
        }

        // Taps the tile until its menu shows: a group on the tile takes the first tap, its tile the second.
        internal static void TapTileForItsMenu(GameMapState map, TileId tile)
        {
            var controller = (GameMapController)map.SubstateManager.ActiveState;
            TapTile(controller, tile);
            UnityPlayer.Run(0.1);
            // The subtile menu is still hidden after the first tap when a group on the tile took
            // that tap, so a second tap is needed to reach the tile's own menu.
            if (!map.DependencyContainer.Resolve<IGameUi>().SubtileView.Visible)
            {
                TapTile(controller, tile);
                UnityPlayer.Run(0.1);
            }
        }

        [Fact]
        public void TheMapShowsTheTilesInTheCamerasViewAndFollowsAScroll()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameMapController controller = StartMap(server);
                IGarrolorMapView map = controller.View;
                TileId capital = GameInfo.Instance.Player.Realm.CapitalPosition;
                // Counts the tile views the map holds now. The 20 to 400 range below only checks
                // that roughly one screen of tiles is built.
                int shown = map.Count();

                Assert.InRange(shown, 20, 400);
                Assert.NotNull(map.GetView(capital));
                Assert.Equal(capital, map.GetView(capital).Model.Position);

                TileId[] before = map.Select(v => v.Model.Position).ToArray();
                // Lies 8 columns left and 7 rows up from the capital; with a capital at (10,10)
                // that is (2,3). Checking that it has no view yet lets its later view show that
                // the scroll brought it in.
                var far = new TileId(capital.X - 8, capital.Y - 7);
                Assert.Null(map.GetView(far));
                controller.FocuseOnTile(far, 0.1f);

                TestApp.RunUntil(() => map.GetView(far) != null);
                // At least one tile shown before the scroll has lost its view, so views follow the
                // camera instead of piling up. The count must also stay between half and double
                // the first count.
                Assert.Contains(before, tile => map.GetView(tile) == null);
                Assert.InRange(map.Count(), shown / 2, shown * 2);
            }
        }

        // A one-finger drag as the pan recognizer reports it to its delegate (the stand-in's Input has no touches).
        private sealed class Drag : IGestureRecognizer, IGestureInfo
        {
            /// <summary>
            /// Settable, so DragTheMap can move the finger between calls. GetTouch ignores touchId
            /// and returns this same point for any id.
            /// </summary>
            public GestureTouchPosition CenterPoint { get; set; }
            public GesturePhaseId Phase { get; set; }
            public GestureInputSourceId InputSource => GestureInputSourceId.Touches;
            public float TimeSinceStarted => 0;
            public bool IsContinuous => true;
            public int TouchCount => 1;
            public GestureTouchPosition GetTouch(int touchId) => CenterPoint;
            public System.Collections.Generic.IEnumerator<GestureTouchPosition> GetEnumerator() { yield return CenterPoint; }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
            public bool Enabled { get; set; } = true;
            /// <summary>
            /// The recognizer state always reads Began, and the movement is carried by Phase
            /// instead.
            /// </summary>
            public GestureRecognizerStateId State => GestureRecognizerStateId.Began;
            public IGestureInfo TouchInfo => this;
            public System.Action<IGestureRecognizer> Delegate { get; set; }
            public void RequireGestureRecognizerToFail(IGestureRecognizer other) { }
            public void Reset() { }
        }

        // The finger moved up and left over the map, step by step.
        private static void DragTheMap(GameMapController controller)
        {
            // The controller's private pan recognizer. Its Delegate is called below with a Drag
            // object as the recognizer.
            var pan = ArmyDialogTests.Field<IGestureRecognizer>(controller, "_panRecognizer");
            var drag = new Drag { Phase = GesturePhaseId.Began, CenterPoint = new GestureTouchPosition { X = 1600, Y = 900 } };
            // Eleven steps, from 0 to 10, and the loop's increment runs the player 0.05 after each
            // call, including the last. The point goes from (1600,900) to (400,100), 120 left and
            // 80 up per step.
            for (int step = 0; step <= 10; step++, UnityPlayer.Run(0.05))
            {
                drag.CenterPoint = new GestureTouchPosition { X = 1600 - step * 120, Y = 900 - step * 80 };
                // The first call reports Began, and every later call reports Changed.
                pan.Delegate(drag);
                drag.Phase = GesturePhaseId.Changed;
            }
        }

        [Fact]
        public void TheRealmMapDraggedToTheWorldsEdgeTakesATapAfterADialogOverItCloses()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameMapController controller = StartMap(server);
                DragTheMap(controller);
                // After the drag, some tile view lies outside the map's MaxRect, so the camera has
                // reached past the world's edge.
                Assert.Contains(controller.View, v => !GameInfo.Instance.Map.MaxRect.Contains(v.Model.Position));

                // a neutral tile's info from its tile view, closed: the map, with tiles beyond the edge in view, takes the next tap
                TapTile(controller, new TileId(10, 3));
                // Cast to the concrete view so that its OnTileInfoClicked handler can be called
                // directly.
                var tileView = (GameUiController_TileView)_map.DependencyContainer.Resolve<IGameUi>().TileView;
                TestApp.RunUntil(() => controller.View.GetView(new TileId(10, 3)).IsSelected);
                tileView.OnTileInfoClicked();
                // The info button opens a separate state, and the wait ends only once that dialog
                // state is active.
                TestApp.RunUntil(() => _map.StateManager.ActiveState is TileInfoDialogState && _map.StateManager.ActiveState.IsActive, 10);
                ((TileInfoDialogState)_map.StateManager.ActiveState).ContentManager.GetComponent<TileInfoDialogBehaviour>().OnClose();
                // Reference comparison with the map state itself, which shows the dialog has
                // closed and the map is the active state again.
                TestApp.RunUntil(() => _map.StateManager.ActiveState == (IAppState)_map, 10);
                // A neighbouring tile, so a new selection proves that the tap was handled rather
                // than leftover selection state.
                TapTile(controller, new TileId(11, 3));
                TestApp.RunUntil(() => controller.View.GetView(new TileId(11, 3)).IsSelected);
            }
        }

        [Fact]
        public void ADragOfTheMapPastTheLoginsTilesBringsInTheTilesItShows()
        {
            // a world larger than the login's 20x20 tiles around the capital (10,10)
            using (GameServerHost server = StartWorld("\"rightBottomCorner\": {\"x\": 20, \"y\": 20}", "\"rightBottomCorner\": {\"x\": 36, \"y\": 32}"))
            {
                GameMapController controller = StartMap(server);
                IGarrolorMapView map = controller.View;
                TileMap tiles = GameInfo.Instance.Map;
                DragTheMap(controller);
                // The drag carried the camera beyond the 20x20 area, so some views have X or Y of
                // 20 or more.
                Assert.Contains(map, v => v.Model.Position.X >= 20 || v.Model.Position.Y >= 20);

                // Every view inside the world's MaxRect must end up with the map's own tile model
                // for its position and a known type, which means the tiles beyond the login's area
                // were loaded.
                TestApp.RunUntil(() => map.Where(v => tiles.MaxRect.Contains(v.Model.Position))
                    .All(v => tiles.Contains(v.Model.Position) && v.Model == tiles[v.Model.Position] && v.Model.Type != TileTypeId.Undefined), 10);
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
                // The unit group manager is a private field declared on GameController and is read
                // through reflection.
                IUnitMapViewManager groups = (IUnitMapViewManager)typeof(GameController)
                    .GetField("_unitGroupManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);

                // Focusing first gives the group's tile a view, which TapTile requires.
                controller.FocuseOnTile(group.Position, 0.1f);
                UnityPlayer.Run(0.3);
                Assert.Equal(group.Position, groups.GetView(group.Id).MapPosition);
                TapTile(controller, group.Position);
                // The first tap on the group's tile selects the group.
                Assert.Equal(group.Id, groups.SelectedGroupId);
                var target = new TileId(group.Position.X + 2, group.Position.Y + 1);
                TapTile(controller, target);
                // The first tap on the target tile only previews the route; the target is 2
                // columns right and 1 row down from the group.
                Assert.True(groups.RouteView.IsPreview);
                TapTile(controller, target); // a second tap on the route's end sends the group
                // Waits for a route with a positive id that belongs to this group.
                TestApp.RunUntil(() => game.TaskManager.Routes.Any(r => r.Id > 0 && r.Group == group), 10);

                UnitRoute route = game.TaskManager.Routes.First(r => r.Group == group);
                Assert.Equal(target, route.EndTile);
                Assert.Same(route, groups.RouteView.Model);

                // another group of the player's selected: the moving group's route leaves the map
                TapTile(controller, new TileId(9, 9));
                // The group on tile (9,9) has id 4.
                Assert.Equal(4, groups.SelectedGroupId);
                Assert.False(groups.RouteView.Enabled);
            }
        }

        // A group's route or battle at its end, removed as the server pushes it.
        internal static void PushTaskRemoved(GameServerHost server, string eventName, UnitTask task, UnitGroup group, string status)
        {
            // The task is sent with a version one above the client's, marked removed and carrying
            // the given status. The group list is empty and the status text goes in unescaped.
            server.Push(eventName, "{\"tasks\":[{\"id\":" + task.Id + ",\"version\":" + (task.Version + 1) + ",\"removed\":true,\"status\":\"" + status + "\",\"groupId\":" + group.Id + "}],\"groups\":[]}");
        }

        // The battle's end as the server pushes it: its task with its result (and the group and the building it removes);
        // a battle the server fought at once (the tutorial's paused one) ends Complete.
        internal static void PushBattleEnd(GameServerHost server, UnitBattle battle, string resultStatus, UnitGroup removed = null, string status = "InProgress", ITileBuilding destroyed = null)
        {
            // Fixed timing, 60 in total with 30 left. The positions and the battle state are then
            // written with the client's own JSON helper.
            var json = new System.Text.StringBuilder("{\"tasks\":[{\"id\":" + battle.Id + ",\"version\":" + (battle.Version + 1) + ",\"status\":\"" + status + "\",\"totalTime\":60,\"timeLeft\":30");
            Garrolor.Game.Serialization.JsonHelpers.Serialize(json, "position", true, battle.Position);
            Garrolor.Game.Serialization.JsonHelpers.Serialize(json, "initialPosition", true, battle.InitialPosition);
            Garrolor.Game.Serialization.JsonHelpers.Serialize(json, "targetPosition", true, battle.TargetPosition);
            Garrolor.Game.Serialization.JsonHelpers.Serialize(json, "state", true, battle.State);
            // targetGroupId is 0 when the battle has no target group. The groups array holds a
            // removal entry only when removed is given, and the buildings key is written only when
            // destroyed is given.
            server.Push("BattlesAddedOrUpdated", json.Append(",\"groupId\":" + battle.Group.Id + ",\"targetGroupId\":" + (battle.TargetGroup != null ? battle.TargetGroup.Id : 0) +
                ",\"userId\":" + battle.UserId + ",\"targetUserId\":" + battle.TargetUserId + ",\"result\":{\"status\":\"" + resultStatus + "\"}}],\"groups\":[" +
                (removed != null ? "{\"id\":" + removed.Id + ",\"version\":" + (removed.Version + 1) + ",\"removed\":true}" : "") + "]" + (destroyed != null ? ",\"buildings\":[{\"id\":" + destroyed.Id +
                ",\"version\":" + (destroyed.Version + 1) + ",\"removed\":true,\"tileId\":" + destroyed.Tile.Id + ",\"type\":\"" + destroyed.Type + "\"}]" : "") + "}").ToString());
        }

        [Fact]
        public void AnAttackOnAnEnemyGroupOpensTheAutoBattleWithBothArmiesLaidOutAndItsResult()
        {
            // the neighbour's group stands next to the player's second group
            using (GameServerHost server = StartWorld("\"id\": 3, \"userId\": 2, \"position\": {\"x\": 16, \"y\": 15}", "\"id\": 3, \"userId\": 2, \"position\": {\"x\": 13, \"y\": 12}"))
            {
                GameMapController controller = StartMap(server);
                GameInfo game = GameInfo.Instance;
                UnitGroup group = game.UnitManager.Groups.First(g => g.Id == 2);
                UnitGroup enemy = game.UnitManager.Groups.First(g => g.Id == 3);
                controller.FocuseOnTile(group.Position, 0.1f);
                UnityPlayer.Run(0.3);
                TapTile(controller, group.Position);

                // the attack button on the enemy group's frame
                ArmyOrderTests.FrameButton(enemy, UnitGroupFrameModeId.Attack).onClick.Invoke();
                // Attacking first brings up a message box, and its OK button is what starts the
                // battle.
                TestApp.RunUntil(() => _map.StateManager.ActiveState is MessageBoxState && _map.StateManager.ActiveState.IsActive);
                ((MessageBoxState)_map.StateManager.ActiveState).ContentManager.GetComponent<MessageBoxBehaviour>().OnOk(); // the neutral's warning
                TestApp.RunUntil(() => game.TaskManager.Battles.Any(b => b.Id > 0 && b.Group == group), 10);

                UnitBattle battle = game.TaskManager.Battles.First(b => b.Group == group);
                // the battle frame's button, once the map takes taps again after the warning box
                var frames = ArmyDialogTests.Field<System.Collections.Generic.List<IUnityUiFrame>>(_map.DependencyContainer.Resolve<IGameUi>(), "_frames");
                TestApp.RunUntil(() => controller.IsActive && frames.OfType<GameAutoBattleFrame>().Any(), 10);
                frames.OfType<GameAutoBattleFrame>().First().OnAutoBattleButtonClicked();
                TestApp.RunUntil(() => _map.StateManager.ActiveState is GameAutoBattleState && _map.StateManager.ActiveState.IsActive, 10);
                var autoBattle = (GameAutoBattleState)_map.StateManager.ActiveState;

                // The view and its fight object are found by type name and private field, because
                // their types are only reached through reflection.
                object view = autoBattle.ContentManager.Root.GetComponentsInChildren<Component>().First(c => c.GetType().Name == "AutoBattleView");
                object fight = view.GetType().GetField("_unitAutoBattle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
                // Reads an army property of the fight as a sequence and returns the x centre of
                // each member's Position rect.
                float[] Lefts(string army) => ((System.Collections.IEnumerable)fight.GetType().GetProperty(army).GetValue(fight)).Cast<object>()
                    .Select(g => ((Rect)g.GetType().GetProperty("Position").GetValue(g)).center.x).ToArray();
                Assert.NotEmpty(Lefts("AttackerArmy"));
                Assert.NotEmpty(Lefts("DefenderArmy"));
                // Every attacker centre lies left of every defender centre.
                Assert.True(Lefts("AttackerArmy").Max() < Lefts("DefenderArmy").Min(), "the player's army stands on the left");

                // the battle's result reaches the view: the player's attack won
                PushBattleEnd(server, battle, "AttackerWon");
                // The private result component of the auto battle behaviour. The wait below passes
                // once the pushed AttackerWon result activates it.
                var shown = (GameAutoBattleResultBehaviour)typeof(GameAutoBattleBehaviour).GetField("_battleResult", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(autoBattle.ContentManager.GetComponent<GameAutoBattleBehaviour>());
                TestApp.RunUntil(() => shown.isActiveAndEnabled, 10);
                // The victory root is active, so the result was shown as a win.
                Assert.True(((GameObject)typeof(GameAutoBattleResultBehaviour).GetField("_victoryRoot", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(shown)).activeSelf);

                // the view stays with its result until its close button leaves it
                UnityPlayer.Run(1);
                Assert.Same(autoBattle, _map.StateManager.ActiveState);
                var close = ArmyDialogTests.Field<UnityEngine.UI.Button>(autoBattle.ContentManager.GetComponent<GameAutoBattleBehaviour>(), "_closeButton");
                Assert.True(close.gameObject.activeInHierarchy && close.interactable);
                close.onClick.Invoke();
                TestApp.RunUntil(() => _map.StateManager.ActiveState == (PrineFen.Foundation.IAppState)_map && _map.IsActive, 10);
            }
        }

        [Fact]
        public void RealmsHaveBordersAgainstOtherLandAndTowersOnlyWhereTheWallLevelAsks()
        {
            // the player's walls are at level 3, the neighbour's at none
            using (GameServerHost server = StartWorld("\"realmInfo\": {\"userId\": 1,", "\"realmInfo\": {\"upgrades\": {\"Walls\": 3}, \"userId\": 1,"))
            {
                GameMapController controller = StartMap(server);
                GameInfo game = GameInfo.Instance;
                // The flag true also searches inactive children, so the borders component is found
                // even when it is hidden.
                Component bordersView = _map.ContentManager.Root.GetComponentsInChildren<Component>(true).First(c => c.GetType().Name == "GarrolorMapBorders");
                // Keyed by objects with TileId and SideId fields. Each value's Tower field is
                // non-null when that border piece has a tower.
                var borders = (System.Collections.IDictionary)bordersView.GetType().GetField("_borders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bordersView);
                (int Owner, int Neighbour, bool Tower)[] Shown()
                {
                    // Runs the player before each read, so border changes from a camera move have
                    // been applied.
                    UnityPlayer.Run(0.2);
                    return borders.Keys.Cast<object>().Select(key =>
                    {
                        var tile = (TileId)key.GetType().GetField("TileId").GetValue(key);
                        var side = (int)key.GetType().GetField("SideId").GetValue(key);
                        object info = borders[key];
                        // The neighbour's owner is -1 when GetNeighbor returns null, for example
                        // at the world's edge.
                        return (game.Map.GetValue(tile).UserId, game.Map.GetNeighbor(tile, side)?.UserId ?? -1, info.GetType().GetField("Tower").GetValue(info) != null);
                    }).ToArray();
                }

                var around = Shown().Where(b => b.Owner == 1).ToArray();
                Assert.NotEmpty(around);
                // No border of the player's realm faces the player's own land, and at least one of
                // them carries a tower.
                Assert.All(around, b => Assert.NotEqual(1, b.Neighbour));
                Assert.Contains(around, b => b.Tower);

                // Focusing on a group of user 2 brings that realm's borders into view. With no
                // wall level, none of them may carry a tower.
                controller.FocuseOnTile(game.UnitManager.Groups.First(g => g.UserId == 2).Position, 0.1f);
                TestApp.RunUntil(() => Shown().Any(b => b.Owner == 2));
                Assert.DoesNotContain(Shown(), b => b.Owner == 2 && b.Tower);
            }
        }
    }
}
