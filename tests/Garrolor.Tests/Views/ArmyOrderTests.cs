/*
 * Drives the realm map's army orders end to end against a local game server whose world JSON each
 * test edits by text through MapViewTests.StartWorld. Select opens the map and taps a group's
 * tile. Frame and FrameButton then read a group's frame through the map controller's private
 * group-view manager. Each test presses a frame button or handler, or pushes a server event with
 * server.Push, and waits with TestApp.RunUntil for the result to show up in GameInfo.Instance's
 * task manager or in the toast that Toast reads. GameInfo.Instance and MapViewTests._map are
 * static and shared, so these tests depend on the assembly-wide switch in TestApp.cs that keeps
 * tests from running in parallel.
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
using UnityEngine.UI;
using Xunit;

namespace Garrolor.Tests.Views
{
    // The realm map's army orders from the start: the group frames' buttons, the stop and army buttons of the selected group.
    public class ArmyOrderTests
    {
        // The map from the start with the player's group selected as a tap on its tile does; the unit view's buttons.
        private static GameUiController_UnitView Select(GameServerHost server, int groupId, out UnitGroup group)
        {
            // Everything below reads GameInfo.Instance and MapViewTests._map, so the map has to be
            // started here first.
            GameMapController controller = MapViewTests.StartMap(server);
            // First throws if the edited world has no group with this id, so the test fails here
            // and not on a later null.
            group = GameInfo.Instance.UnitManager.Groups.First(g => g.Id == groupId);
            // Focusing takes 0.1 s and the frames run for 0.3 s, so the camera has stopped moving
            // before the tap is aimed at the tile.
            controller.FocuseOnTile(group.Position, 0.1f);
            UnityPlayer.Run(0.3);
            MapViewTests.TapTile(controller, group.Position);
            // The view is cast to its concrete controller because the tests use its StopButton and
            // click handlers; another IGameUi implementation would make the cast throw.
            return (GameUiController_UnitView)MapViewTests._map.DependencyContainer.Resolve<IGameUi>().UnitView;
        }

        // A group's frame on the map (the selected group's, or another's as the selection shows it), in the mode its view gave it.
        private static GameUiController_UnitView.GameUnitGroupFrame Frame(UnitGroup group)
        {
            // The map state's active substate is taken to be the map controller; any other
            // substate makes the cast throw.
            var controller = (GameMapController)MapViewTests._map.SubstateManager.ActiveState;
            // The group-view manager is a private field, so it is read by reflection through
            // ArmyDialogTests.Field.
            var groups = ArmyDialogTests.Field<IUnitMapViewManager>(controller, "_unitGroupManager");
            // A few frames run so that the frame's mode reflects the latest selection or server
            // update before it is read.
            UnityPlayer.Run(0.2);
            return (GameUiController_UnitView.GameUnitGroupFrame)groups.GetView(group.Id).UiFrame;
        }

        // The group's frame in the given mode; returns the button that mode shows.
        internal static Button FrameButton(UnitGroup group, UnitGroupFrameModeId mode)
        {
            var frame = Frame(group);
            // Checking the mode first means a failure reports which mode the view gave the frame,
            // not just that a button is missing.
            Assert.Equal(mode, frame.Mode);
            Button button = frame.GetButton(mode);
            // onClick.Invoke skips Unity's input handling, so this assert stands in for a real
            // tap: the button must be visible in the hierarchy and enabled.
            Assert.True(button.gameObject.activeInHierarchy && button.interactable);
            return button;
        }

        [Fact]
        public void AGroupMergedIntoTheNeighbouringGroupGetsAMergeTask()
        {
            // the second group stands next to the fourth
            using (GameServerHost server = MapViewTests.StartWorld("\"id\": 2, \"userId\": 1, \"position\": {\"x\": 12, \"y\": 12}", "\"id\": 2, \"userId\": 1, \"position\": {\"x\": 9, \"y\": 8}"))
            {
                Select(server, 2, out UnitGroup group);
                GameInfo game = GameInfo.Instance;
                UnitGroup other = game.UnitManager.Groups.First(g => g.Id == 4);
                // A distance of 1 confirms the edit made the groups neighbours, which is the
                // condition for the merge button appearing on the other group's frame.
                Assert.Equal(1, game.Map.CalcTileDistance(group.Position, other.Position));

                // the merge button on the neighbouring group's frame
                FrameButton(other, UnitGroupFrameModeId.Merge).onClick.Invoke();
                // Only a merge with a positive Id ends the wait, so an entry with a zero or
                // negative Id does not pass for the finished request.
                TestApp.RunUntil(() => game.TaskManager.Merges.Any(m => m.Id > 0 && m.Group == group), 10);
                // Assert.Same compares references, so the task's TargetGroup has to be the very
                // object held by the unit manager, not a copy with equal fields.
                Assert.Same(other, game.TaskManager.Merges.First(m => m.Group == group).TargetGroup);
            }
        }

        [Fact]
        public void AHeroGroupOnANeutralTileAtTheBorderCapturesIt()
        {
            // the hero's group stands on the neutral tile east of the realm; the palace at level 2 allows a larger realm
            using (GameServerHost server = MapViewTests.StartWorld("\"id\": 1, \"userId\": 1, \"position\": {\"x\": 10, \"y\": 10}", "\"id\": 1, \"userId\": 1, \"position\": {\"x\": 12, \"y\": 10}"))
            {
                Select(server, 1, out UnitGroup group);
                GameInfo game = GameInfo.Instance;
                // UserId 0 is how the test expects a neutral tile to look, which is what a capture
                // needs.
                Assert.Equal(0, game.Map.GetValue(group.Position).UserId);
                Assert.NotNull(group.Hero);

                // in normal play the HUD is full (what needs a realm shown) and the frame offers the capture
                var hud = ArmyDialogTests.Field<GameObject[]>(MapViewTests._map.DependencyContainer.Resolve<IGameUi>(), "_hideIfRealNotCreated");
                // NotEmpty guards the All below, which would pass on an empty array.
                Assert.NotEmpty(hud);
                Assert.All(hud, element => Assert.True(element.activeSelf));
                FrameButton(group, UnitGroupFrameModeId.CaptureTile).onClick.Invoke();
                TestApp.RunUntil(() => game.TaskManager.Captures.Any(c => c.Id > 0 && c.Group == group), 10);
                // The capture targets the tile the group stands on, not a neighbouring one.
                Assert.Equal(group.Position, game.TaskManager.Captures.First(c => c.Group == group).TargetPosition);
            }
        }

        [Fact]
        public void ACaptureBeyondThePalacesRealmSizeIsNotOfferedOnTheGroupsFrame()
        {
            // the hero's group on the neutral tile east of the realm, whose 13 tiles are above the level-1 palace's 12
            using (GameServerHost server = MapViewTests.StartWorld("\"id\": 1, \"userId\": 1, \"position\": {\"x\": 10, \"y\": 10}", "\"id\": 1, \"userId\": 1, \"position\": {\"x\": 12, \"y\": 10}",
                "\"type\": \"Palace\", \"level\": 2}", "\"type\": \"Palace\", \"level\": 1}"))
            {
                Select(server, 1, out UnitGroup group);
                // the frame offers no capture (the map's handler would refuse it with a message box that no tap reaches)
                var frame = Frame(group);
                // With the realm already at the level-1 palace's limit, the frame falls back to no
                // mode rather than showing a disabled capture.
                Assert.Equal(UnitGroupFrameModeId.None, frame.Mode);
                Assert.False(frame.GetButton(UnitGroupFrameModeId.CaptureTile).gameObject.activeInHierarchy);
                // Both checks confirm that nothing went to the server: no capture task exists and
                // the group is still free.
                Assert.Empty(GameInfo.Instance.TaskManager.Captures);
                Assert.False(group.IsTaskAssigned);
            }
        }

        [Fact]
        public void AnAttackIsCalledOffByTheStopDuringItsPreparationAndAMovingGroupsStopIsShownDisabled()
        {
            // the player's second group stands next to the neighbour's group
            using (GameServerHost server = MapViewTests.StartWorld("\"id\": 2, \"userId\": 1, \"position\": {\"x\": 12, \"y\": 12}", "\"id\": 2, \"userId\": 1, \"position\": {\"x\": 11, \"y\": 10}",
                "\"id\": 3, \"userId\": 2, \"position\": {\"x\": 16, \"y\": 15}", "\"id\": 3, \"userId\": 2, \"position\": {\"x\": 12, \"y\": 10}"))
            {
                GameUiController_UnitView ui = Select(server, 2, out UnitGroup group);
                GameInfo game = GameInfo.Instance;
                IAppStateManager states = MapViewTests._map.StateManager;
                FrameButton(game.UnitManager.Groups.First(g => g.Id == 3), UnitGroupFrameModeId.Attack).onClick.Invoke();
                // The attack first asks for confirmation in a message box; OnOk is called on its
                // behaviour directly to accept it.
                TestApp.RunUntil(() => states.ActiveState is MessageBoxState && states.ActiveState.IsActive);
                ((MessageBoxState)states.ActiveState).ContentManager.GetComponent<MessageBoxBehaviour>().OnOk();
                TestApp.RunUntil(() => game.TaskManager.Battles.Any(b => b.Id > 0 && b.Group == group), 10);
                UnityPlayer.Run(0.5); // the battle's event, 0.3 s after the server's answer

                // during the battle's preparation the stop is shown and enabled; it calls the attack off
                TileMenuTests.Tap(ui.StopButton, ui.OnStopButtonClicked);
                // Both conditions are needed: removing the battle alone does not prove that the
                // group was released from its task.
                TestApp.RunUntil(() => !game.TaskManager.Battles.Any() && !group.IsTaskAssigned, 10);

                // a moving group's stop is shown disabled
                var controller = (GameMapController)MapViewTests._map.SubstateManager.ActiveState;
                // The target is two columns west and one row south of the group, on land in this
                // world, so a route can be planned there.
                var target = new TileId(group.Position.X - 2, group.Position.Y + 1);
                // As in the test of the army button, the first tap only previews the route; the
                // second tap on the same tile sends it.
                MapViewTests.TapTile(controller, target);
                MapViewTests.TapTile(controller, target);
                TestApp.RunUntil(() => game.TaskManager.Routes.Any(r => r.Id > 0 && r.Group == group), 10);
                // A few more frames let the unit view change the stop button's state after the
                // route arrives.
                UnityPlayer.Run(0.2);
                Assert.True(ui.StopButton.gameObject.activeInHierarchy);
                // The button stays visible but not interactable, so a route cannot be stopped
                // while the group is moving.
                Assert.False(ui.StopButton.interactable);
            }
        }

        [Fact]
        public void ARouteTheServerStopsBeforeABusyDestinationShowsTheStopReasonOnTheMap()
        {
            using (GameServerHost server = TestServer.Start())
            {
                Select(server, 2, out UnitGroup group);
                GameInfo game = GameInfo.Instance;
                var controller = (GameMapController)MapViewTests._map.SubstateManager.ActiveState;
                // Two taps on the same tile: the first previews the route and the second orders
                // it.
                MapViewTests.TapTile(controller, new TileId(14, 13));
                MapViewTests.TapTile(controller, new TileId(14, 13));
                UnitRoute route = null;
                // The lambda assigns route as a side effect, so the route the server numbered is
                // available once the wait ends.
                TestApp.RunUntil(() => (route = game.TaskManager.Routes.FirstOrDefault(r => r.Id > 0 && r.Group == group)) != null, 10);

                // The route's own path is echoed back; for example, a path through (13,12) and
                // (14,13) becomes {"position":{"x":13,"y":12}},{"position":{"x":14,"y":13}}.
                string waypoints = string.Join(",", route.Path.Select(p => "{\"position\":{\"x\":" + p.X + ",\"y\":" + p.Y + "}}"));
                // The version is one above the client's copy and the task is marked removed and
                // Finished with the DestinationIsBusy reason, so the client handles it as a route
                // that ended early.
                server.Push("RoutesAddedOrUpdated", "{\"tasks\":[{\"id\":" + route.Id + ",\"version\":" + (route.Version + 1) + ",\"removed\":true,\"position\":{\"x\":12,\"y\":12}," +
                    "\"status\":\"Finished\",\"groupId\":2,\"stopReason\":\"DestinationIsBusy\",\"route\":[" + waypoints + "]}],\"groups\":[]}");
                // The toast has to match the localized text for that stop reason, so the wait also
                // covers the localization lookup.
                TestApp.RunUntil(() => Toast() == MessageHelpers.GetLocalizedUnitRouteStopReason(UnitRouteStopReasonId.DestinationIsBusy), 10);
                // Single requires exactly one stopped route, and its obstacle has to be the tile
                // the route would have entered next.
                Assert.Equal(route.NextTile, game.NotificationManager.StoppedRoutes.Single().ObstaclePosition);
            }
        }

        [Fact]
        public void ARouteTheServerRefusesShowsTheBusyTileToastOnTheMap()
        {
            // the target is water at the server, and land in the map that a pushed update gave the client
            using (GameServerHost server = MapViewTests.StartWorld("{\"position\": {\"x\": 4, \"y\": 15}, \"type\": \"Hills\"}", "{\"position\": {\"x\": 4, \"y\": 15}, \"type\": \"Hills\"},\n    {\"position\": {\"x\": 14, \"y\": 13}, \"type\": \"Water\"}"))
            {
                GameUiController_UnitView ui = Select(server, 2, out UnitGroup group);
                GameInfo game = GameInfo.Instance;
                var controller = (GameMapController)MapViewTests._map.SubstateManager.ActiveState;
                var target = new TileId(14, 13);
                // Unix time is used as the version so that it comes after the version the client
                // already holds for that tile.
                server.Push("TilesUpdated", "{\"tiles\":[{\"id\":" + game.Map.GetValue(target).Id + ",\"version\":" + DateTimeHelpers.UnixNow +
                    ",\"position\":{\"x\":14,\"y\":13},\"type\":\"FarmingLand\"}]}");
                // The taps only make sense once the client sees the tile as passable; before that
                // the map would not plan a route to it.
                TestApp.RunUntil(() => game.Map.GetValue(target).IsPassable);
                MapViewTests.TapTile(controller, target);
                MapViewTests.TapTile(controller, target);

                // The server, which still has water there, refuses the route, and the client shows
                // its busy-tile message.
                TestApp.RunUntil(() => Toast() == "game.busy_tile".Localized(), 10);
            }
        }

        [Fact]
        public void TheArmyButtonOpensTheSelectedGroupsArmyManagement()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameUiController_UnitView ui = Select(server, 1, out UnitGroup group);
                // The handler is called directly, not through its button, with the group already
                // selected by Select.
                ui.OnGroupManagementClicked();
                var states = MapViewTests._map.StateManager;
                TestApp.RunUntil(() => states.ActiveState is ArmyManagementDialogState && states.ActiveState.IsActive, 10);
                // A short extra run lets the dialog fill its texts after it becomes active.
                UnityPlayer.Run(0.1);

                // its units, type and count; its close button returns to the map, whose taps preview the group's route
                var view = ((ArmyManagementDialogState)states.ActiveState).ContentManager.GetComponent<ArmyManagementDialogBehaviour>();
                string units = ArmyDialogTests.Field<UnityEngine.UI.Text>(view, "_unitsText").text;
                // The counts 10 and 5 come from the test world's first group; each line reads as
                // the unit type's localized name, a colon and the count.
                Assert.Contains(MessageHelpers.GetUnitLocalizedDescription(UnitTypeId.Warrior).Name + ": 10", units);
                Assert.Contains(MessageHelpers.GetUnitLocalizedDescription(UnitTypeId.Archer).Name + ": 5", units);
                var close = ArmyDialogTests.Field<UnityEngine.UI.Button>(view, "_closeButton");
                Assert.True(close.gameObject.activeInHierarchy && close.interactable);
                close.onClick.Invoke();
                // The cast to IAppState makes == compare references, and waiting for the substate
                // to be active ensures the map takes taps again.
                TestApp.RunUntil(() => states.ActiveState == (IAppState)MapViewTests._map && MapViewTests._map.SubstateManager.ActiveState.IsActive, 10);
                var controller = (GameMapController)MapViewTests._map.SubstateManager.ActiveState;
                MapViewTests.TapTile(controller, new TileId(group.Position.X + 2, group.Position.Y + 1));
                // A single tap on a free tile gives only a preview, which shows that the group is
                // still selected after the dialog closes.
                Assert.True(ArmyDialogTests.Field<IUnitMapViewManager>(controller, "_unitGroupManager").RouteView.IsPreview);
            }
        }

        [Fact]
        public void AHeroGroupOfAPlayerChoosingARealmLocationMovesInstantlyAndFoundsTheRealmWhereItStands()
        {
            // the player without a realm yet chooses its place; the hero's group stands on open land and is moved at once to the tile tapped
            using (GameServerHost server = MapViewTests.StartWorld("\"state\": \"Normal\",\n      \"rating\": 10", "\"state\": \"WorldInitRealmLocation\",\n      \"rating\": 10",
                "\"id\": 1, \"userId\": 1, \"position\": {\"x\": 10, \"y\": 10}", "\"id\": 1, \"userId\": 1, \"position\": {\"x\": 4, \"y\": 15}"))
            {
                GameMapController controller = MapViewTests.StartMap(server);
                GameInfo game = GameInfo.Instance;
                // This check confirms that the world edit put the player into the realm-location
                // stage.
                Assert.Equal(UserStateId.WorldInitRealmLocation, game.Player.State);
                UnitGroup hero = game.UnitManager.Groups.First(g => g.Id == 1);
                controller.FocuseOnTile(hero.Position, 0.1f);
                UnityPlayer.Run(0.3);
                // In this stage one tap moves the hero's group at once; no route preview or
                // confirmation is involved.
                MapViewTests.TapTile(controller, new TileId(5, 15));
                TestApp.RunUntil(() => hero.Position == new TileId(5, 15), 10);

                FrameButton(hero, UnitGroupFrameModeId.PlaceHero).onClick.Invoke();
                // Founding is done once the tile under the hero belongs to the player and is the
                // realm's capital.
                TestApp.RunUntil(() => game.Map.GetValue(hero.Position).UserId == game.Player.Id, 10);
                Assert.Equal(hero.Position, game.Player.Realm.CapitalPosition);
                // the realm's land: the palace's tile and its six neighbours
                TestApp.RunUntil(() => Enumerable.Range(0, 6).All(side => game.Map.GetValue(hero.Position.GetNeighborId(side)).UserId == game.Player.Id), 10);
            }
        }

        [Fact]
        public void AnUpgradeOfTheBuildingWhoseTileABattleStartsFromIsRefusedWithAToast()
        {
            // the player's second group stands on the farm's tile, the neighbour's group next to it
            using (GameServerHost server = MapViewTests.StartWorld("\"id\": 2, \"userId\": 1, \"position\": {\"x\": 12, \"y\": 12}", "\"id\": 2, \"userId\": 1, \"position\": {\"x\": 11, \"y\": 10}",
                "\"id\": 3, \"userId\": 2, \"position\": {\"x\": 16, \"y\": 15}", "\"id\": 3, \"userId\": 2, \"position\": {\"x\": 12, \"y\": 10}"))
            {
                Select(server, 2, out UnitGroup group);
                GameInfo game = GameInfo.Instance;
                IAppStateManager states = MapViewTests._map.StateManager;
                FrameButton(game.UnitManager.Groups.First(g => g.Id == 3), UnitGroupFrameModeId.Attack).onClick.Invoke();
                TestApp.RunUntil(() => states.ActiveState is MessageBoxState && states.ActiveState.IsActive);
                ((MessageBoxState)states.ActiveState).ContentManager.GetComponent<MessageBoxBehaviour>().OnOk();
                TestApp.RunUntil(() => game.TaskManager.Battles.Any(b => b.Id > 0 && b.Group == group), 10);
                // After the attack is confirmed the message box closes, and the map state has to
                // be active again before its tile menu can be used.
                TestApp.RunUntil(() => states.ActiveState is GameMapState && states.ActiveState.IsActive);

                // The tile opened is the one the battle starts from, which also holds the farm.
                MapViewTests.TapTileForItsMenu(MapViewTests._map, group.Position);
                Screens.TileMenuTests.Tap(MapViewTests._map, SubtileButtonId.Upgrade);
                TestApp.RunUntil(() => Toast() == "battles.battle_on_tile".Localized());
                // The extra frames give any dialog time to open; the map state staying active
                // shows the upgrade was refused at once.
                UnityPlayer.Run(0.3);
                Assert.IsType<GameMapState>(states.ActiveState);
            }
        }

        [Fact]
        public void ABattleAgainstThePlayerAndItsResultReachTheMapAsToasts()
        {
            using (GameServerHost server = TestServer.Start())
            {
                MapViewTests.StartMap(server);
                // The same time is used as the version and the creation time of both pushed
                // events, so the client takes each as new.
                long now = DateTimeHelpers.UnixNow;
                // In this battle the neighbour's group 3 attacks the player's group 2, and the
                // player is the target, which should trigger the under-attack toast.
                server.Push("BattlesAddedOrUpdated", "{\"tasks\":[{\"id\":900,\"version\":" + now + ",\"position\":{\"x\":12,\"y\":13},\"status\":\"InProgress\",\"totalTime\":60,\"timeLeft\":60," +
                    "\"targetPosition\":{\"x\":12,\"y\":12},\"groupId\":3,\"targetGroupId\":2,\"userId\":2,\"targetUserId\":1}],\"groups\":[]}");
                // The toast is matched against the localized key, so a change to that text does
                // not break the test.
                TestApp.RunUntil(() => Toast() == "notifications.player_attacked".Localized());

                // the player defended: the neighbour's attack lost
                server.Push("BattleResultsAddedOrUpdated", "{\"battles\":[{\"id\":901,\"version\":" + now + ",\"createTime\":" + now + ",\"senderUserId\":2,\"recipientUserId\":1," +
                    "\"position\":{\"x\":12,\"y\":12},\"attackerUserId\":2,\"attackerUserName\":\"Neighbour\",\"defenderUserId\":1,\"result\":{\"status\":\"DefenderWon\",\"rewards\":{\"xp\":10}}}]}");
                // The victory message is a format filled in with the attacker's name from the
                // pushed result; the wait is longer because this toast comes after the first one.
                TestApp.RunUntil(() => Toast() == string.Format("notifications_state.victory_message_format".Localized(), "Neighbour"), 15);
            }
        }

        // The toast shown by the notifications' middle (default) place.
        internal static string Toast()
        {
            // The first root object of the GameNotifications scene is taken to hold the
            // notification managers; passing true to GetComponentInChildren also finds them while
            // they are inactive.
            GameObject root = UnityEngine.SceneManagement.SceneManager.GetSceneByName("GameNotifications").GetRootGameObjects()[0];
            // Field follows a chain of private fields, from the holder through the middle-right
            // manager and its view to the text shown.
            return ArmyDialogTests.Field<UnityEngine.UI.Text>(root.GetComponentInChildren<GameNotificationManagersHolder>(true),
                "_middleRightNotificationManager", "_view", "_notificationText").text;
        }
    }
}
