/*
 * A tutorial scenario that guides a group to one map position.
 */
using System;
namespace Garrolor.Game
{
    public interface IGroupNavigationTutorialScenario : ITutorialScenario, IDisposable
    {
        TileId TargetMapPosition { get; }

    }
}
