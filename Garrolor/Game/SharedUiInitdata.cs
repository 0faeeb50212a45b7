/*
 * Carries the resources, message commands, navigation tools, app tools and game info that a shared
 * UI is set up with.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public struct SharedUiInitdata
    {
        public IGameResources GameResources;
        public IGameCommands_Messages MessageCommands;
        public IMapNavigationTools MapNavigationTools;
        public IGameAppTools GameAppTools;
        public GameInfo GameInfo;
    }
}
