/*
 * Groups the game's server-side commands into one service: a property for each area's command set,
 * plus the pathfinder and server events, login, data loading and the tile rectangle in view.
 */
#region Using Directives

using System.Collections;

using PrineFen.Foundation;

#endregion

namespace Garrolor.Game
{
    public interface IGameCommands : IServiceManager, INamedContext
    {
        IGameCommands_Realm Realm { get; }
        IGameCommands_Tiles Tiles { get; }
        IGameCommands_Units Units { get; }
        IGameCommands_Messages Messages { get; }
        IGameCommands_Diplomacy Diplomacy { get; }
        IGameCommands_BattleResult BattleResult { get; }
        IGameCommands_Market Market { get; }
        IGameCommands_Profile Profile { get; }
        IGameCommands_Contacts Contacts { get; }
        IGameCommands_Debug Debug { get; }
        IGamePathfinder Pathfinder { get; }
        IGameCommands_Boost Boost { get; }
        IGameCommands_DailyQuests DailyQuests { get; }
        IGameCommands_InternalWorkerStore InternalWorkerStore { get; }
        IGameCommands_Tutorial Tutorial { get; }
        IServerEvents ServerEvents { get; }

        /// <summary>
        /// Rectangle last passed to SetViewRect.
        /// </summary>
        TileIdRect ViewRect { get; }

        IAsyncOperation<LoginInfo> Login();

        /// <summary>
        /// Used from debug menu to connect to any server
        /// </summary>
        IAsyncOperation<LoginInfo> Login(ServerId serverId);

        IAsyncOperation<LoginInfo> LoginWorld(string deviceId, string worldUrl);

        /// <summary>
        /// Used for login into tutorial world with heroes from heroBank.
        /// </summary>
        IAsyncOperation<LoginInfo> LoginWorld(string deviceId, string worldUrl, int[] heroBanckIds);

        /// <summary>
        /// The extra task enumerator is optional and defaults to null.
        /// </summary>
        IAsyncOperation LoadGameData(IEnumerator additionalTasks = null);

        void SetViewRect(TileIdRect rect);
        void Reset();
        void Sync();
    }
}
