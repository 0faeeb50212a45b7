/*
 * Tile map of Garrolor tile views with a settable display mode and active tile view.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;

    public interface IGarrolorMapView : ITileMapView<IGarrolorTileView>
    {
        GameViewModeId DisplayMode { get; set; }
        IGarrolorTileView ActiveView { get; set; }
    }
}
