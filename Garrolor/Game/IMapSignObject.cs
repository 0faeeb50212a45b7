/*
 * Two kinds of map object that add nothing to IMapObject.
 */
namespace Garrolor.Game
{
    public interface IMapSignObject : IMapObject
    {
    }

    public interface IMapRangeItem : IMapObject
    {
    }
}
