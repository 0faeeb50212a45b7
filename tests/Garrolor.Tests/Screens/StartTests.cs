/*
 * Starts the program against a game server started for each test and checks its path from the
 * start to the realm map, including a refused login and an outdated client. StartUntil starts the
 * app pointed at the server's URL and polls its state manager until a state of the requested type
 * is active. The other test classes use it to reach their first screen.
 */
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using VoxelBusters.NativePlugins;
using Xunit;

namespace Garrolor.Tests.Screens
{
    // The program's start: AppRoot, the main menu and its login, against the game-server stand-in.
    public class StartTests
    {
        // Starts the program pointed at the server and runs it until the state manager shows a state of type T.
        internal static T StartUntil<T>(GameServerHost server, double timeoutSeconds = 20) where T : class, IAppState
        {
            IAppStateManager states = TestApp.Start(serverUrl: server.MainUrl).StateManager;
            // Both conditions must hold before the state is returned cast to T.
            TestApp.RunUntil(() => states.ActiveState is T && states.ActiveState.IsActive, timeoutSeconds);
            return (T)states.ActiveState;
        }

        [Fact]
        public void APlayerInAWorldGoesFromTheStartIntoItsMap()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartUntil<GameMapState>(server);

                GameInfo game = GameInfo.Instance;
                Assert.Equal(1, game.Player.Id);
                // The capital's tile must be in the client's map, and the player must have unit
                // groups.
                Assert.NotNull(game.Map.GetValue(game.Player.Realm.CapitalPosition));
                Assert.NotEmpty(game.UnitManager.Groups);
            }
        }

        [Fact]
        public void ALoginTheServerRefusesShowsAMessageBoxWhoseOkLogsInAgain()
        {
            using (GameServerHost server = TestServer.Start())
            {
                server.LoginError = "error.wrong_token";

                var box = StartUntil<MessageBoxState>(server);
                // A refused login shows the no-connection text, not the server's error key.
                Assert.Equal("disconnect.no_internet_connection".Localized(), box.Controller.Text);

                // The error is cleared before OK, so the login that follows succeeds.
                server.LoginError = null;
                box.ContentManager.GetComponent<MessageBoxBehaviour>().OnOk();
                TestApp.RunUntil(() => box.StateManager.ActiveState is GameMapState, 20);
            }
        }

        [Fact]
        public void AnOutdatedClientIsAskedToUpdateAndLogsInAgainAfterwards()
        {
            using (GameServerHost server = TestServer.Start())
            {
                server.ClientOutdated = true;
                IAppStateManager states = TestApp.Start(serverUrl: server.MainUrl).StateManager;

                bool alertPressed = false;
                // The || keeps the flag true once a press has succeeded and stops further presses,
                // so the wait ends at the first alert button pressed.
                TestApp.RunUntil(() => alertPressed = alertPressed || NPBinding.UI.PressAlertButton(), 20);

                // With the outdated flag cleared, the login that follows is expected to reach the
                // map.
                server.ClientOutdated = false;
                TestApp.RunUntil(() => states.ActiveState is GameMapState, 20);
            }
        }
    }
}
