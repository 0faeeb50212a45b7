/*
 * A tutorial scenario aimed at selecting one tile position.
 */
using System;
namespace Garrolor.Game
{
    public interface ITileSelectionTutorialScenario : ITutorialScenario, IDisposable
    {
        TileId TargetTilePosition { get; }

    }
}
