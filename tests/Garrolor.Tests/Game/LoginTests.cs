using System.Linq;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Xunit;

namespace Garrolor.Tests.Game
{
    public class LoginTests
    {
        internal static IGameCommands StartClient(GameServerHost server)
        {
            TestApp.Start(serverUrl: server.MainUrl);
            return UnityUtility.ResolveService<IGameCommands>();
        }

        internal static T Wait<T>(T operation) where T : IAsyncOperation
        {
            TestApp.RunUntil(() => operation.IsCompleted, 20);
            return operation;
        }

        // Login, world login and game data, as the login screen runs them.
        internal static GameInfo EnterWorld(IGameCommands commands)
        {
            IAsyncOperation<LoginInfo> login = Wait(commands.Login());
            Assert.True(login.IsCompletedSuccessfully, login.StatusText);
            string worldUrl = login.Result.User.RealmInfo.WorldUrl;
            IAsyncOperation<LoginInfo> world = Wait(commands.LoginWorld(DeviceInfoProvider.DeviceUniqueId, worldUrl));
            Assert.True(world.IsCompletedSuccessfully, world.StatusText);
            IAsyncOperation load = Wait(commands.LoadGameData());
            Assert.True(load.IsCompletedSuccessfully, load.StatusText);
            return GameInfo.Instance;
        }

        [Fact]
        public void LoginThenWorldThenGameDataFillGameInfo()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameInfo game = EnterWorld(StartClient(server));

                Assert.Equal(1, game.Player.Id);
                Assert.Equal(new TileId(10, 10), game.Player.Realm.CapitalPosition);
                Assert.NotNull(game.Map.GetValue(new TileId(10, 10)));
                Assert.True(game.Map.Buildings.Count > 0);
                Assert.Contains(game.UnitManager.Groups, group => group.Id == 1 && group.UserId == 1);
            }
        }

        [Fact]
        public void ALoginTheServerRefusesIsReportedAsAnError()
        {
            using (GameServerHost server = TestServer.Start())
            {
                server.LoginError = "error.wrong_token";

                IAsyncOperation<LoginInfo> login = Wait(StartClient(server).Login());

                Assert.False(login.IsCompletedSuccessfully);
                Assert.Contains("error.wrong_token", login.StatusText);
            }
        }

        [Fact]
        public void AnOutdatedClientIsToldSo()
        {
            using (GameServerHost server = TestServer.Start())
            {
                server.ClientOutdated = true;

                IAsyncOperation<LoginInfo> login = Wait(StartClient(server).Login());

                Assert.False(login.IsCompletedSuccessfully);
                Assert.Contains(ServerApiData.ErrorVersionOutdate, login.StatusText);
            }
        }
    }
}
