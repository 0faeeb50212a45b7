/*
 * A tile map view whose tiles are world tile views; neither adds members.
 */
namespace Garrolor.Game
{
    public interface IGarrolorWorldMapView : ITileMapView<IGarrolorWorldTileView>
    {
    }

    public interface IGarrolorWorldTileView : ITileView
    {
    }
}
