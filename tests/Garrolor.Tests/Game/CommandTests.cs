using System;
using System.Linq;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using Xunit;

namespace Garrolor.Tests.Game
{
    // Each command class's job, through GameCommands as AppRoot creates it, against the game-server stand-in.
    public class CommandTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own test server and
        /// logged-in client, and Dispose stops that server.
        /// </summary>
        private readonly GameServerHost _server = TestServer.Start();
        private readonly IGameCommands _commands;
        private readonly GameInfo _game;

        public CommandTests()
        {
            _commands = LoginTests.StartClient(_server);
            // Read only after StartClient: the login builds the GameInfo that becomes
            // GameInfo.Instance, so reading it earlier would get no model or an older one.
            _game = GameInfo.Instance;
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Runs the app until the condition holds, with 10 as the limit passed to RunUntil.
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            TestApp.RunUntil(condition, 10);
        }

        /// <summary>
        /// Waits on the request's handle only, not on the model change it leads to.
        /// </summary>
        private static void Wait(IAsyncWaitHandle handle)
        {
            TestApp.RunUntil(() => handle.IsCompleted, 10);
        }

        private UnitGroup Group(int id)
        {
            return _game.UnitManager.Groups.GetValue(id);
        }

        [Fact]
        public void TilesCreateABuildingWithItsConstructionTask()
        {
            TileInfo tile = _game.Map.GetValue(new TileId(10, 9));

            _commands.Tiles.CreateBuilding(tile, TileBuildingId.Farm, 1);
            // Only a task with an Id above 0 counts, so a task still at Id 0 does not end the
            // wait.
            Until(() => _game.TaskManager.TileBuildingTasks.Any(task => task.Id > 0 && task.Position == tile.Position));

            Assert.Equal(TileBuildingId.Farm, tile.BuildingType);
            Assert.True(tile.Building.IsTaskAssigned);
        }

        [Fact]
        public void PathfinderTakesTheShortestWayAndGoesRoundWater()
        {
            UnitGroup group = Group(2);

            // Both targets must be reachable from group 2's tile in the test world.
            TileId[] open = _commands.Pathfinder.GetPath(group, new TileId(12, 16));
            TileId[] roundWater = _commands.Pathfinder.GetPath(group, new TileId(4, 5));

            // A path holds both ends, so on open ground its length is the hex distance plus one.
            Assert.Equal(group.Position.GetDistance(new TileId(12, 16)) + 1, open.Length);
            Assert.Equal(group.Position, roundWater.First());
            Assert.Equal(new TileId(4, 5), roundWater.Last());
            // Each step is one hex and never lands on water, so the path to (4, 5) has to go
            // round.
            for (int n = 1; n < roundWater.Length; n++)
            {
                Assert.Equal(1, roundWater[n - 1].GetDistance(roundWater[n]));
                Assert.NotEqual(TileTypeId.Water, _game.Map.GetValue(roundWater[n]).Type);
            }
            // An unreachable tile gives null, not an empty array.
            Assert.Null(_commands.Pathfinder.GetPath(group, new TileId(5, 5)));
        }

        [Fact]
        public void PathfinderRefusesATargetOffTheMap()
        {
            // A target off the map throws, while an unreachable one on the map gives null.
            Assert.ThrowsAny<Exception>(() => _commands.Pathfinder.GetPath(Group(2), new TileId(40, 40)));
        }

        [Fact]
        public void UnitsMoveAGroupAlongThePathfindersRoute()
        {
            UnitGroup group = Group(2);
            TileId[] path = _commands.Pathfinder.GetPath(group, new TileId(14, 12));

            _commands.Units.Move(group, path);
            Until(() => _game.TaskManager.Routes.Any(route => route.Id > 0 && route.Group == group));

            Assert.Equal(new TileId(14, 12), _game.TaskManager.Routes.First(route => route.Group == group).EndTile);
        }

        [Fact]
        public void ARouteTheServerRefusesLeavesTheGroupIdle()
        {
            UnitGroup group = Group(2);

            // (5, 5) is refused by the server; the group is marked busy at once, before any answer
            // arrives.
            _commands.Units.Move(group, new[] { group.Position, new TileId(5, 5) });
            Assert.True(group.IsTaskAssigned);
            // The refusal clears the task and adds no route.
            Until(() => !group.IsTaskAssigned);

            Assert.Empty(_game.TaskManager.Routes);
        }

        [Fact]
        public void RealmStartsARealmUpgrade()
        {
            TileInfo palace = _game.Map.CapitalTile;

            _commands.Realm.Upgrade(palace, RealmUpgradeId.Walls, 1);
            Until(() => _game.TaskManager.RealmUpgrades.Any(task => task.Id > 0));
        }

        [Fact]
        public void BoostFinishesABuildingConstruction()
        {
            TileInfo tile = _game.Map.GetValue(new TileId(10, 9));
            _commands.Tiles.CreateBuilding(tile, TileBuildingId.Farm, 1);
            Until(() => _game.TaskManager.TileBuildingTasks.Any(task => task.Id > 0));
            TileBuildingConstruction construction = _game.TaskManager.TileBuildingTasks.First(task => task.Id > 0);

            _commands.Boost.BoostTask(tile, construction);
            // A boosted construction leaves the task list, and the building keeps the level it was
            // built to.
            Until(() => !_game.TaskManager.TileBuildingTasks.Any());

            Assert.Equal(1, tile.Building.Level);
            Assert.False(tile.Building.IsTaskAssigned);
        }

        [Fact]
        public void MessagesAreSentAndRemoved()
        {
            _commands.Messages.SendMessage(2, "Trade", "Wood for stone?");
            Until(() => _game.NotificationManager.Messages.Any(message => message.Subject == "Trade"));
            ITextNotification sent = _game.NotificationManager.Messages.First(message => message.Subject == "Trade");

            _commands.Messages.RemoveMessage(sent);
            Until(() => !_game.NotificationManager.Messages.Any(message => message.Subject == "Trade"));
        }

        [Fact]
        public void ChatSendsAndMutesOverTheChatSocket()
        {
            // The same user entry also carries the chat mute state.
            var neighbour = (IUserChatStatusInfo)_game.Users.GetValue(2);

            _commands.Messages.SendChatMessage(2, "hi there");
            _commands.Messages.SetMuteFlag(2, true);
            // Both go over the chat socket and may arrive in either order, so they are awaited
            // together.
            Until(() => _game.Chat.Any(message => message.Text == "hi there") && neighbour.MuteState);
        }

        [Fact]
        public void DiplomacySendsAnOffer()
        {
            IUserInfo neighbour = _game.Users.GetValue(2);

            _commands.Diplomacy.DeclareWar(neighbour);
            Until(() => _game.NotificationManager.DiplomacyOffers.Any(offer => offer.SenderUserId == 1));

            Assert.Equal(UserRelationTypeId.War, neighbour.Relation);
        }

        [Fact]
        public void MarketTradeMovesResources()
        {
            int wood = _game.RealmStats.Resources[ResourceTypeId.Wood];
            int stone = _game.RealmStats.Resources[ResourceTypeId.Stone];

            // The request completes before the resources change, so the two are awaited
            // separately.
            Wait(_commands.Market.MakeTradeOffer(ResourceTypeId.Wood, 100, ResourceTypeId.Stone));
            // Wood drops by exactly the 100 offered; stone is only checked to rise, since the rate
            // is not fixed here.
            Until(() => _game.RealmStats.Resources[ResourceTypeId.Wood] == wood - 100);

            Assert.True(_game.RealmStats.Resources[ResourceTypeId.Stone] > stone);
        }

        [Fact]
        public void ContactsSyncKeepsThePlayerAndTheContacts()
        {
            _commands.Contacts.Sync();
            // Sync gives nothing to wait on, so the app runs for a fixed 0.5.
            UnityEngine.UnityPlayer.Run(0.5);

            Assert.Equal(1, _game.Player.Id);
            Assert.NotNull(_game.Users.GetValue(2));
        }

        [Fact]
        public void BattleResultsAreDeleted()
        {
            // The test world must start with at least one battle result, or First throws.
            IBattleResultInfo result = _game.NotificationManager.BattleResults.First();

            _commands.BattleResult.DeleteBattleResult(result);
            Until(() => !_game.NotificationManager.BattleResults.Any());
        }

        [Fact]
        public void DailyQuestsGiveTheirReward()
        {
            // Needs a quest that has reached its target but has not been collected.
            IDailyQuestInstance quest = _game.DailyQuests.First(q => !q.IsCompleted && q.CurrentProgress == q.TargetProgress);

            Wait(_commands.DailyQuests.CollectDailyQuestReward(quest));

            Assert.True(_game.DailyQuests.GetValue(quest.Id).IsCompleted);
        }

        [Fact]
        public void InternalStoreSellsAWorker()
        {
            int builders = _game.RealmStats.TotalBuilders;

            Wait(_commands.InternalWorkerStore.BuyWorkerInternalStoreItem("1"));
            Until(() => _game.RealmStats.TotalBuilders > builders);
        }

        [Fact]
        public void TutorialCreatesAUnitGroup()
        {
            int groups = _game.UnitManager.Groups.Count;

            Wait(_commands.Tutorial.CreateUnitGroup(1, new UnitArray(), new TileId(11, 11)));

            Assert.Equal(groups + 1, _game.UnitManager.Groups.Count);
        }

        [Fact]
        public void ProfileSavesTheUsersName()
        {
            _game.Player.Name = "Ada";

            // SaveUserInfo gives nothing to wait on, so the app runs for a fixed 0.5.
            _commands.Profile.SaveUserInfo(_game.Player, "en");
            UnityEngine.UnityPlayer.Run(0.5);

            // The name is read back through a fresh login, so this checks the server's copy and
            // not the local model.
            IAsyncOperation<LoginInfo> login = LoginTests.Wait(_commands.Login());
            Assert.Equal("Ada", login.Result.User.Name);
        }

        [Fact]
        public void APushedTilesUpdatedEventChangesTheMap()
        {
            TileInfo tile = _game.Map.GetValue(new TileId(12, 11));

            // The version is the current Unix time, so it is newer than the tile's own version;
            // the model ignores older versions.
            _server.Push("TilesUpdated", "{\"tiles\":[{\"id\":" + tile.Id + ",\"version\":" + DateTimeHelpers.UnixNow +
                ",\"position\":{\"x\":12,\"y\":11},\"userId\":1}]}");

            Until(() => tile.UserId == 1);
        }
    }
}
