/*
 * Root in-game UI contract joining the Unity UI controller and the shared services with the tile,
 * map, unit, subtile, compass, HUD and frame sub-views.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Root interface for in-game UI services.
    /// </summary>
    public interface IGameUi : IUnityUiController, ISharedGameUi
    {
        IGameUi_TileView TileView { get; }

        IGameUi_MapView MapView { get; }

        IGameUi_UnitView UnitView { get; }

        IGameUi_Subtile SubtileView { get; }

        ICompassControl Compass { get; }

        IGameUi_Hud Hud { get; }

        IGameUi_Frames MapFrames { get; }
    }
}
