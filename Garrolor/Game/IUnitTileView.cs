/*
 * Enumerable game view bound to a single TileId, exposed through Tile.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System.Collections;

namespace Garrolor.Game
{
  public interface IUnitTileView : IUnityGameView, IEnumerable, IMvcView
  {

    TileId Tile { get; }
  }
}
