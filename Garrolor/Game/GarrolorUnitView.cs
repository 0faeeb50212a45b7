using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  /// <summary>
  /// Unit view placed at its group's tile on a map.
  /// </summary>
  internal abstract class GarrolorUnitView : UnitView
  {
    protected GameInfo _gameInfo;

    ////- Public -/////

    protected void Initialize(GameInfo gameInfo)
    {
      // Must run before the first OnUpdate, because ApplyPosition reads _gameInfo.Map.
      _gameInfo = gameInfo;
    }

    ////- Private -/////

    protected override void OnUpdate()
    {
      // Every update moves through SetPosition, so overriding views animate.
      ApplyPosition(true);
    }

    protected virtual TileId GetGroupPosition()
    {
      return Model.Position;
    }

    // Animated: through SetPosition, which the views override to move smoothly; else the view jumps.
    protected void ApplyPosition(bool animated)
    {
      // The position is relative to the map's pivot tile.
      var position = UnitGroupViewHelper.CalcTilePosition3d(GetGroupPosition(), _gameInfo.Map.PivotTileId);
      if (animated)
      {
        SetPosition(position);
      }
      else
      {
        transform.localPosition = position;
      }
    }

    protected virtual void SetPosition(Vector3 position)
    {
      transform.localPosition = position;
    }
  }
}
