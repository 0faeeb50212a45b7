using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Screens;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Xunit;

namespace Garrolor.Tests.Game
{
    // The game commands as the program's start leaves them: logged into the stand-in's world, its data loaded.
    internal static class LoginTests
    {
        /// <summary>
        /// Runs the program's start against the server until the map state is reached, then takes
        /// the commands from the services.
        /// </summary>
        internal static IGameCommands StartClient(GameServerHost server)
        {
            StartTests.StartUntil<GameMapState>(server);
            return UnityUtility.ResolveService<IGameCommands>();
        }

        /// <summary>
        /// Returns the operation itself so the caller can read Result; the limit here is 20.
        /// </summary>
        internal static T Wait<T>(T operation) where T : IAsyncOperation
        {
            TestApp.RunUntil(() => operation.IsCompleted, 20);
            return operation;
        }
    }
}
