/*
 * Runs server JSON through JsonHelpers into the GameInfo model and checks the results: login
 * creating the player, a sync filling the map, units and tasks and raising their events, older
 * versions being ignored while objects listed as old are removed, and Update counting tasks down.
 * Login builds a GameInfo from LoginText over a 100 by 100 world; ReadSync parses one sync
 * response and returns its timestamp, and both the data and that timestamp are then passed to
 * Sync. Each test calls Login first, and every later step depends on the player it creates.
 */
using System.Linq;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using SimpleJSON;
using Xunit;

namespace Garrolor.Tests.Model
{
    public class GameInfoSyncTests
    {
        /// <summary>
        /// User 7, "Ann", at level 3 with the capital at (5,5); the response timestamp is 100.
        /// </summary>
        private const string LoginText =
            "{\"success\":true,\"timestamp\":100,\"data\":{\"user\":{\"id\":7,\"version\":1,\"name\":\"Ann\",\"state\":\"WorldDefault\"," +
            "\"level\":{\"level\":3,\"xp\":10,\"levelXp\":50},\"realmInfo\":{\"userId\":7,\"capital\":{\"x\":5,\"y\":5},\"worldUrl\":\"http://w\"}}," +
            "\"token\":\"T\",\"resourcesUrl\":\"http://res\",\"wsInfo\":{\"wsAddress\":\"127.0.0.1\",\"wsPort\":8081,\"wsDisconnectTimeout\":30}}}";

        /// <summary>
        /// Every object has version 5: tile 1 is the capital and holds Palace 11 at level 2; group
        /// 21 stands at (6,5) with 3 warriors, 2 archers and a Lord hero; route 41 has two points
        /// and 4 s left; construction 51 is raising building 11 to level 3 with 30 s left.
        /// </summary>
        private const string SyncText =
            "{\"success\":true,\"timestamp\":200,\"data\":{" +
            "\"viewRect\":{\"leftTopCorner\":{\"x\":0,\"y\":0},\"rightBottomCorner\":{\"x\":9,\"y\":9}}," +
            "\"tiles\":[{\"id\":1,\"version\":5,\"position\":{\"x\":5,\"y\":5},\"type\":\"FarmingLand\",\"userId\":7,\"isCapital\":true}," +
            "{\"id\":2,\"version\":5,\"position\":{\"x\":6,\"y\":5},\"type\":\"Forest\",\"userId\":0,\"roadLevel\":2}]," +
            "\"buildings\":[{\"id\":11,\"version\":5,\"tileId\":1,\"type\":\"Palace\",\"level\":2}]," +
            "\"groups\":[{\"id\":21,\"version\":5,\"userId\":7,\"position\":{\"x\":6,\"y\":5},\"status\":\"Idle\",\"units\":{\"Warrior\":3,\"Archer\":2}}]," +
            "\"heroes\":[{\"id\":31,\"version\":5,\"groupId\":21,\"type\":\"Lord\"}]," +
            "\"routes\":[{\"id\":41,\"version\":5,\"groupId\":21,\"status\":\"InProgress\",\"totalTime\":10,\"timeLeft\":4," +
            "\"route\":[{\"position\":{\"x\":6,\"y\":5}},{\"position\":{\"x\":7,\"y\":5}}]}]," +
            "\"constructions\":[{\"id\":51,\"version\":5,\"buildingId\":11,\"type\":\"Palace\",\"level\":3,\"status\":\"InProgress\",\"totalTime\":60,\"timeLeft\":30}]}}";

        private static GameInfo Login()
        {
            ServerDataContext context;
            var loginInfo = new LoginInfo();
            JsonHelpers.DeserializeLoginInfo(loginInfo, JsonHelpers.DeserializeServerResponse(LoginText, out context));
            // The world spans tiles 0 to 99 on both axes, which covers the sync's view rectangle
            // of 0 to 9.
            var world = new WorldInfo { Size = new TileIdRect(0, 0, 99, 99) };
            // The first test shows that this construction also makes the new object
            // GameInfo.Instance.
            return new GameInfo(loginInfo.User, world, context.Timestamp);
        }

        private static SyncData ReadSync(string text, out long timestamp)
        {
            ServerDataContext context;
            var data = new SyncData();
            // The response's timestamp is returned separately so the caller can pass it to Sync
            // along with the data.
            JsonHelpers.DeserializeSyncData(data, JsonHelpers.DeserializeServerResponse(text, out context));
            timestamp = context.Timestamp;
            return data;
        }

        [Fact]
        public void LoginInfoMakesThePlayer()
        {
            var gameInfo = Login();

            Assert.Same(gameInfo, GameInfo.Instance);
            Assert.Equal(7, gameInfo.Player.Id);
            Assert.Equal("Ann", gameInfo.Player.Name);
            Assert.Equal(3, gameInfo.Player.Level.Level);
            Assert.Equal(new TileId(5, 5), gameInfo.Player.Realm.CapitalPosition);
        }

        [Fact]
        public void SyncDataFillsMapUnitsAndTasks()
        {
            var gameInfo = Login();
            int tilesAdded = 0, groupsAdded = 0;
            gameInfo.Map.ObjectAdded += (s, e) => tilesAdded++;
            gameInfo.UnitManager.Groups.ObjectAdded += (s, e) => groupsAdded++;
            bool tasksSynced = false;
            gameInfo.TaskManager.CollectionSynced += (s, e) => tasksSynced = true;

            long timestamp;
            gameInfo.Sync(ReadSync(SyncText, out timestamp), timestamp);

            // The two tiles cause two ObjectAdded events and the one group causes one; the route's
            // Count of 2 matches its two points, and the single construction is linked to building
            // 11.
            Assert.Equal(2, tilesAdded);
            Assert.Equal(1, groupsAdded);
            Assert.True(tasksSynced);
            Assert.Equal(TileTypeId.Forest, gameInfo.Map[new TileId(6, 5)].Type);
            Assert.Equal(TileBuildingId.Palace, gameInfo.Map.CapitalTile.BuildingType);
            Assert.Equal(2, gameInfo.Map.CapitalTile.Building.Level);

            var group = gameInfo.UnitManager.Groups.SelectOne(new TileId(6, 5));
            Assert.Equal(3, group.GetUnitCount(UnitTypeId.Warrior));
            Assert.Equal(HeroTypeId.Lord, group.Hero.Type);
            Assert.Same(gameInfo.TaskManager.Routes.GetValue(41), group.Task);
            Assert.Equal(2, gameInfo.TaskManager.Routes.GetValue(41).Count);
            Assert.Same(gameInfo.Map.Buildings.GetValue(11), gameInfo.TaskManager.TileBuildingTasks.Single().Building);
        }

        [Fact]
        public void OlderVersionIsIgnoredAndMissingObjectsAreRemoved()
        {
            var gameInfo = Login();
            long timestamp;
            gameInfo.Sync(ReadSync(SyncText, out timestamp), timestamp);
            int changed = 0, removed = 0;
            gameInfo.Map.ObjectChanged += (s, e) => changed++;
            gameInfo.UnitManager.Groups.ObjectRemoved += (s, e) => removed++;

            // Every version is lowered from 5 to 3, the forest becomes hills, and the group moves
            // from "groups" into "oldGroups", leaving "groups" empty.
            var older = SyncText.Replace("\"version\":5", "\"version\":3").Replace("\"Forest\"", "\"Hills\"")
                .Replace("\"groups\":[{", "\"groups\":[],\"oldGroups\":[{");
            gameInfo.Sync(ReadSync(older, out timestamp), timestamp);

            // Version 3 is older than the 5 already held, so the tile is not changed, no change
            // event is raised and it stays Forest; group 21 is still removed through oldGroups
            // even though its entry carries version 3.
            Assert.Equal(0, changed);
            Assert.Equal(TileTypeId.Forest, gameInfo.Map[new TileId(6, 5)].Type);
            Assert.Equal(1, removed);
            Assert.Null(gameInfo.UnitManager.Groups.GetValue(21));
        }

        [Fact]
        public void TasksCountDownAndAskForSync()
        {
            var gameInfo = Login();
            long timestamp;
            gameInfo.Sync(ReadSync(SyncText, out timestamp), timestamp);
            int suspended = 0;
            gameInfo.TaskManager.ObjectSuspended += () => suspended++;

            // The route had 4 s left, so 3 s of update leave 1 s and it is not yet suspended.
            gameInfo.Update(3.0f);
            var route = gameInfo.TaskManager.Routes.GetValue(41);
            Assert.Equal(1.0f, route.TimeLeft, 3);
            Assert.Equal(0, suspended);

            // Another 2 s takes the route past zero, which suspends it and raises ObjectSuspended
            // once; the construction had 30 s, and 3 + 2 s later it has 25 s left and is still
            // running.
            gameInfo.Update(2.0f);
            Assert.Equal(1, suspended);
            Assert.True(route.IsSuspended);
            Assert.Equal(25.0f, gameInfo.TaskManager.TileBuildingTasks.Single().TimeLeft, 3);
        }
    }
}
