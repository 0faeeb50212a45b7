#region Using Directives

using UnityEngine;

using PrineFen.Foundation.Unity;

#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Static class that initializes subsystem and registers all required services using Unity ServiceLocator.
    /// Can be used to validate that all required classes are available.
    /// </summary>
    public static class GameLogicRoot
    {
        /// <summary>
        /// Create and Initialize subsystem
        /// </summary>
        public static IGameCommands InitializeGameCommands(GameObject serviceRoot)
        {
            // The concrete GameCommands is created here, but callers only see IGameCommands. Both
            // initializers use the same factory call and flag, so service setup stays the same for
            // each.
            return UnityUtility.CreateServiceManager<GameCommands>(serviceRoot, true);
        }

        /// <summary>
        /// Create and Initialize subsystem
        /// </summary>
        public static IGameSettings InitializeGameSettings(GameObject serviceRoot)
        {
            return UnityUtility.CreateServiceManager<GameSettings>(serviceRoot, true);
        }
    }
}
