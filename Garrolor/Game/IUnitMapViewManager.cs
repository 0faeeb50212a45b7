using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  /// <summary>
  /// Garrolor Unit Manager (wrapper for  UnitManager)
  /// </summary>
  public interface IUnitMapViewManager : IUnitViewManager<IUnitMapView>, IGameViewManagerEvents<IGameView>
  {
    /// <summary>
    /// A single route view exposed by the manager, not one per unit.
    /// </summary>
    IUnitRouteView RouteView { get; }
    int SelectedGroupId { get; set; }
  }
}
