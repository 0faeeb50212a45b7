/*
 * Lets callers set the center tile and range whose damage area is highlighted.
 */
using PrineFen.Foundation;

namespace Garrolor.Game
{
  public interface IDamageTileViewManager : IMvcView
  {
    void SetNewDamageRange(TileId selectedCenterTile, int damageRange);
  }
}
