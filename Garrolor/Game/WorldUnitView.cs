/*
 * Keeps a world-map unit's visual resource in step with its group model on each update. It picks a
 * hero or troopers resource, swaps it when the resolved type changes, tints it by the owner's
 * relation, sets or clears the owner's emblem, and shows a garrison icon for the player's own
 * garrisoned units. Initialize must run before updates, which use the injected resources.
 */
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  /// <summary>
  /// Unit view on world map.
  /// </summary>
  internal class WorldUnitView : GarrolorUnitView, IWorldUnitView
  {
    private IGameResources _gameResources;
    private IWorldMapUi _gameUi;
    private IWorldUnitResource _unitResource;

    ////- Public -/////

    public void Initialize(GameInfo gameInfo, IGameResources gameResources, IWorldMapUi gameUi)
    {
      Initialize(gameInfo);
      _gameResources = gameResources;
      _gameUi = gameUi;
    }

    protected override void OnUpdate()
    {
      base.OnUpdate();
      var group = Model;
      var typeId = group.Hero != null ? ObjectTypeId.Hero : ObjectTypeId.Troopers;
      var unitResourseTypeId = _gameResources.GetObjectTypeId(typeId);
      var relation = _gameInfo.Users.GetRelation(group.UserId);
      // The resource is created on the first update and replaced only when the type changes; the
      // old one is disposed first so just one is held.
      if (_unitResource == null || unitResourseTypeId != _unitResource.TypeId)
      {
        if (_unitResource != null)
        {
          _unitResource.Dispose();
        }
        _unitResource = _gameResources.GetResource<IWorldUnitResource>(unitResourseTypeId);
        _unitResource.ParentTransform = transform;
      }
      // Tint and emblem are reapplied on every update, even when the resource is reused.
      _unitResource.TintColor = _gameResources.GetUserColor(relation);
      if (relation != UserRelationTypeId.None)
      {
        var emblemId = _gameInfo.Users.GetEmblemId(group.UserId);
        var emblem = _gameResources.UserEmblems[emblemId];
        _unitResource.Emblem = emblem;
      }
      else
      {
        // Clearing matters because a reused resource would otherwise keep the previous owner's
        // emblem.
        _unitResource.Emblem = null;
      }
      _unitResource.SetGarrisonIconVisible(group.UserId == _gameInfo.Player.Id && group.Status == UnitStatusId.InGarrison);
    }

    protected override void Dispose(bool disposing)
    {
      if (_unitResource != null)
      {
        _unitResource.Dispose();
        // Nulling the field keeps a repeated Dispose from releasing the resource twice.
        _unitResource = null;
      }
      base.Dispose(disposing);
    }
  }
}
