/*
 * Drives the program from startup into the realm map against a local game server and checks the
 * HUD and the world map through their UI components. Each test starts a server in a using block
 * and reaches GameMapState through StartMap. It then calls button handlers directly and polls with
 * TestApp.RunUntil until the expected state, text or view offset appears. The static _map is
 * shared: StartMap sets it, and RunUntilActive, SearchTheWorldMap and the tests read it, so
 * StartMap must run first. Edited worlds are made by parsing the server's world file as JSON,
 * changing it and writing it back before the server starts.
 */
using System;
using System.Linq;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Garrolor.Tests.Screens
{
    // The realm map's HUD and the world map, from the start: the HUD's counters, its buttons, the world map.
    public class HudTests
    {
        /// <summary>
        /// Overwritten by every StartMap call, so it always refers to the realm map of the test
        /// currently running.
        /// </summary>
        private static GameMapState _map;

        // Starts the program into the realm map; returns its HUD (the state's game UI, as it registers it).
        private static GameHud StartMap(GameServerHost server)
        {
            _map = StartTests.StartUntil<GameMapState>(server);
            // The cast throws InvalidCastException if the registered UI's Hud is not a GameHud.
            return (GameHud)_map.DependencyContainer.Resolve<IGameUi>().Hud;
        }

        // The text of the HUD's value shown under the part named after its field (the text in a group of its own).
        private static string Shown(Component hud, string field)
        {
            // Passing true includes inactive children, so hidden counters are still found; the
            // first match in hierarchy order wins.
            foreach (Text text in hud.GetComponentsInChildren<Text>(true))
            {
                if (text.transform.parent.parent.name == field || text.name == field)
                {
                    return text.text;
                }
            }
            // Null when nothing matches; polls comparing against it stay false until they time
            // out, and int.Parse on it throws.
            return null;
        }

        private static void RunUntilActive<T>() where T : class, IAppState
        {
            // Uses _map's state manager, which also switches to StorageState, WorldMapState and
            // dialog states, so it can wait for any of them after StartMap.
            TestApp.RunUntil(() => _map.StateManager.ActiveState is T && _map.StateManager.ActiveState.IsActive, 10);
        }

        [Fact]
        public void TheRealmMapAfterLoginShowsThePlayersCountersOnItsHud()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameHud hud = StartMap(server);

                RealmStatistics stats = GameInfo.Instance.RealmStats;
                // Only the storage text is polled because the HUD fills in after the map starts;
                // the other counters are asserted at once, so they must be set no later than
                // storage. Each is shown as current/total, for example 21500/50000.
                TestApp.RunUntil(() => Shown(hud, "_storage") == stats.StorageFilling + "/" + stats.TotalStorageCapacity);
                Assert.Equal(stats.AvailableBuilders + "/" + stats.TotalBuilders, Shown(hud, "_builders"));
                Assert.Equal(stats.Count + "/" + stats.Limit, Shown(hud, "_limit"));
                Assert.Equal(GameInfo.Instance.Player.Level.Level.ToString(), Shown(hud, "_levelText"));
            }
        }

        [Fact]
        public void CollectAllOnTheHudEmptiesTheStoragesIntoTheRealmAndTheHudFollows()
        {
            // Adds a single storage at tile (11,10) holding 300 Wood to the world's statistics.
            using (GameServerHost server = StartWorld(world => world["statistics"]["storage"] = JSON.Parse("[{\"position\":{\"x\":11,\"y\":10},\"resources\":{\"Wood\":300}}]")))
            {
                GameHud hud = StartMap(server);
                RealmStatistics stats = GameInfo.Instance.RealmStats;
                // 21500 is the realm's fill with this world before collecting; the 300 Wood should
                // raise it to 21800.
                TestApp.RunUntil(() => Shown(hud, "_storage") == "21500/50000");

                TileMenuTests.Tap(hud.GetCollectAllResourcesButton());

                TestApp.RunUntil(() => Shown(hud, "_storage") == "21800/50000");
                // Running one more second and checking again catches a later update that would put
                // the old count back.
                UnityPlayer.Run(1);
                Assert.Equal("21800/50000", Shown(hud, "_storage"));
                // 5300 Wood means 5000 before collecting plus the storage's 300.
                Assert.Equal(5300, stats.Resources[ResourceTypeId.Wood]);
                Assert.Empty(stats.GetAllStoragesPositions());
            }
        }

        [Fact]
        public void AMessageFromANeighbourReachesTheMapAsAToastAndOnTheHudsCounter()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameHud hud = StartMap(server);

                UnityPlayer.Run(0.5);
                // Read as the baseline after half a second, so the expected count below is
                // relative to whatever the world starts with.
                int unread = int.Parse(Shown(hud, "_unreadMessageCountText"));
                // One new message (id 7, version 1, from user 2 to user 1) should raise the unread
                // count by exactly one.
                server.Push("MessagesAddedOrUpdated", "{\"messages\":[{\"id\":7,\"version\":1,\"text\":\"new_message\",\"senderUserId\":2,\"recipientUserId\":1}]}");

                TestApp.RunUntil(() => Shown(hud, "_unreadMessageCountText") == (unread + 1).ToString());
                // The null-conditional yields null while no toast exists, and comparing with true
                // keeps the wait going in that case.
                TestApp.RunUntil(() => Views.ArmyOrderTests.Toast()?.EndsWith("new_message") == true);
            }
        }
    
        [Fact]
        public void TheHudsStorageAndWorldInfoButtonsOpenTheirDialogs()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartMap(server);
                // The handlers are called directly on the realm map's UI behaviour, not through
                // button clicks.
                GameUiBehaviour buttons = _map.ContentManager.GetComponent<GameUiBehaviour>();

                buttons.OnStorageInfoClicked();
                RunUntilActive<StorageState>();
                ((UnityAppState)_map.StateManager.ActiveState).Exit();
                RunUntilActive<GameMapState>();

                buttons.OnOpenWorldInfoDialogClicked();
                RunUntilActive<WorldInfoDialogState>();
            }
        }

        // A world larger than the realm map's view, so the world map has tiles to fetch.
        private static GameServerHost StartLargeWorld()
        {
            // A 60 by 60 world; the search test relies on this width to clamp column 95 to 59.
            return StartWorld(world => world["world"]["size"]["rightBottomCorner"] = JSON.Parse("{\"x\":60,\"y\":60}"));
        }

        // The stand-in with its world file changed as JSON.
        private static GameServerHost StartWorld(Action<JSONNode> change)
        {
            // The lambda gets the world file text; change edits the parsed node in place before it
            // is serialised back.
            return TestServer.Start(TestServer.WorldFile(text =>
            {
                JSONNode world = JSON.Parse(text);
                change(world);
                return world.ToString();
            }));
        }

        // From the HUD into the world map (it fetches the tiles it shows); its search finds a far tile (fetched and
        // selected, the view centred on it). Returns the world map.
        private static WorldMapState SearchTheWorldMap(TileId far)
        {
            // The shared tile map that the world map fills as it fetches tiles.
            TileMap tiles = GameInfo.Instance.Map;
            _map.ContentManager.GetComponent<GameUiBehaviour>().OnOpenWorldMapClick();
            RunUntilActive<WorldMapState>();
            var world = (WorldMapState)_map.StateManager.ActiveState;
            // Read through reflection from the state's private _worldMapView field.
            TileIdRect shown = ArmyDialogTests.Field<ITileMapView>(world, "_worldMapView").VisibleTileRect;
            // Range(Min, Max - Min) stops at Max - 1, so Max is exclusive: Min.X 0 and Max.X 20
            // check columns 0 to 19. The wait ends once every visible tile has been fetched.
            TestApp.RunUntil(() => Enumerable.Range(shown.Min.X, shown.Max.X - shown.Min.X)
                .All(x => Enumerable.Range(shown.Min.Y, shown.Max.Y - shown.Min.Y).All(y => tiles.Contains(new TileId(x, y)))));
            // The far tile must still be missing, so finding it later proves the search fetched
            // it.
            Assert.False(tiles.Contains(far));

            Search(world, far.X.ToString(), far.Y.ToString());
            RunUntilFound(world, far);
            Assert.True(tiles.Contains(far));
            return world;
        }

        // The world map's search window (opened from its button unless open) with the coordinates typed (each field's
        // change checks its text, as typing calls it) and its search button tapped; returns the window.
        private static SearchTileWindowBehaviour Search(WorldMapState world, string x, string y)
        {
            // A second search reuses the window that is already open.
            if (!(world.SubstateManager.ActiveState is SearchTileWindowSubstate))
            {
                world.ContentManager.GetComponent<WorldUiBehaviour>().OpenSearchTileWindow();
                TestApp.RunUntil(() => world.SubstateManager.ActiveState is SearchTileWindowSubstate && world.SubstateManager.ActiveState.IsActive);
            }
            var search = world.ContentManager.GetComponent<SearchTileWindowBehaviour>();
            foreach (InputField input in search.GetComponentsInChildren<InputField>(true))
            {
                // Any field not named _xInput gets y, so with two fields the second one receives
                // y.
                input.text = input.name == "_xInput" ? x : y;
            }
            search.OnXTextChanged();
            search.OnYTextChanged();
            search.Search();
            return search;
        }

        // The searched tile selected and the world map's view centred on it.
        private static void RunUntilFound(WorldMapState world, TileId tile)
        {
            var view = world.DependencyContainer.Resolve<IGarrolorWorldMapView>();
            // Selection and centring must both hold; the offset is compared with a tolerance.
            TestApp.RunUntil(() => view.SelectedTileId == tile && At(view.Offset, Centred(view.Model, tile)));
        }

        private static bool At(Vector2 offset, Vector2 expected)
        {
            // 0.01 absorbs float drift left by the view's movement.
            return (offset - expected).magnitude < 0.01f;
        }

        private static Vector2 Centred(TileMap map, TileId tile)
        {
            float x, y;
            map.CalcTilePosition(tile, out x, out y);
            // Negating the tile position centres it: a tile at (120, 80) needs offset (-120, -80).
            return new Vector2(-x, -y);
        }

        [Fact]
        public void TheWorldMapFetchesItsTilesFindsASearchedTileGoesHomeAndBackToTheRealm()
        {
            using (GameServerHost server = StartLargeWorld())
            {
                StartMap(server);
                // (50,50) lies inside the 60-tile world but outside the view shown first.
                WorldMapState world = SearchTheWorldMap(new TileId(50, 50));
                var view = world.DependencyContainer.Resolve<IGarrolorWorldMapView>();
                WorldUiBehaviour buttons = world.ContentManager.GetComponent<WorldUiBehaviour>();

                // An empty x field shows the error text; the same window and error Text are reused
                // by the next searches.
                Text error = Search(world, "", "12").GetComponentsInChildren<Text>(true).First(t => t.name == "_errorText");
                Assert.True(error.gameObject.activeSelf);
                Assert.Equal("world_map.search_coordinates_window.error_text".Localized(), error.text);
                Search(world, "-", "12"); // a minus typed alone: no number
                Assert.Equal("world_map.search_coordinates_window.error_uncorrect_text".Localized(), error.text);
                Search(world, "95", "12"); // past the 60 tiles wide world's edge: its last column
                RunUntilFound(world, new TileId(59, 12));

                // Centres the world view on the player's capital.
                buttons.SetHomeCapetal();
                TestApp.RunUntil(() => At(view.Offset, Centred(view.Model, GameInfo.Instance.Player.Realm.CapitalPosition)));

                // Returns from the world map to the realm map.
                buttons.SetGameView();
                RunUntilActive<GameMapState>();
            }
        }

        [Fact]
        public void AGroupLeavingItsGarrisonWhileTheWorldMapShowsItLosesItsGarrisonIcon()
        {
            // The group's JSON prefix, left without its closing brace so it matches inside the
            // world file.
            string garrison = "{\"id\": 2, \"userId\": 1, \"position\": {\"x\": 12, \"y\": 12}, \"status\": \"InGarrison\"";
            // Replace swaps the Idle form for the InGarrison one, so group 2 starts in its
            // garrison.
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world.Replace(garrison.Replace("InGarrison", "Idle"), garrison))))
            {
                StartMap(server);
                _map.ContentManager.GetComponent<GameUiBehaviour>().OnOpenWorldMapClick();
                RunUntilActive<WorldMapState>();
                var units = ArmyDialogTests.Field<IWorldUnitViewManager>(_map.StateManager.ActiveState, "_worldUnitManager");
                UnitGroup group = GameInfo.Instance.UnitManager.Groups.First(g => g.Id == 2);
                // The unit view appears only after the world map has loaded the group.
                TestApp.RunUntil(() => units.GetView(group.Id) != null);
                // Reaches the icon through two private fields: the view's _unitResource, then its
                // _garrisonIcon.
                var icon = ArmyDialogTests.Field<GameObject>(ArmyDialogTests.Field<GameWorldUnitBehaviour>(units.GetView(group.Id), "_unitResource"), "_garrisonIcon");
                TestApp.RunUntil(() => icon.activeSelf);

                // The pushed group carries its current version plus one, for example 4 when it
                // holds 3, with status Idle.
                server.Push("UnitsAddedOrUpdated", "{\"groups\":[{\"id\":2,\"version\":" + (group.Version + 1) + ",\"userId\":1,\"position\":{\"x\":12,\"y\":12}," +
                    "\"status\":\"Idle\",\"level\":1,\"units\":{\"Warrior\":3}}],\"tasks\":[]}");
                // Waits for the model to change first, so a still-visible icon cannot be blamed on
                // an update that has not arrived.
                TestApp.RunUntil(() => group.Status == UnitStatusId.Idle);
                TestApp.RunUntil(() => !icon.activeSelf);
            }
        }

        [Fact]
        public void GoToCapitalOnTheHudBringsTheRealmMapBackFromATileChosenOnTheWorldMap()
        {
            using (GameServerHost server = StartLargeWorld())
            {
                StartMap(server);
                // Resolved before leaving for the world map, so it is the same realm view whose
                // offset is checked on return.
                var realm = _map.DependencyContainer.Resolve<IGarrolorMapView>();
                SearchTheWorldMap(new TileId(50, 50)).ContentManager.GetComponent<WorldUiBehaviour>().SetGameView();
                RunUntilActive<GameMapState>();
                // Back on the realm map, the view centres on the tile chosen on the world map.
                TestApp.RunUntil(() => At(realm.Offset, Centred(GameInfo.Instance.Map, new TileId(50, 50))));
                UnityPlayer.Run(1); // the move onto the chosen tile ends (a move in progress ignores another)

                _map.ContentManager.GetComponent<GameUiBehaviour>().OnGoToCapitalClicked();
                // After the earlier move has finished, Go to capital recentres the realm view on
                // the capital.
                TestApp.RunUntil(() => At(realm.Offset, Centred(GameInfo.Instance.Map, GameInfo.Instance.Player.Realm.CapitalPosition)));
            }
        }
    }
}
