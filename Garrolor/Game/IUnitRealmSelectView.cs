/*
 * Internal game view contract that is given a realm location as a TileInfo.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  internal interface IUnitRealmSelectView : IUnityGameView
  {
    void SetRealmLocation(TileInfo tile);
  }
}
