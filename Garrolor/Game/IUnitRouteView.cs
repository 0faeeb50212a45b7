using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  /// <summary>
  /// Route View
  /// </summary>
  public interface IUnitRouteView : IUnityGameView, IMvcView<UnitRoute>
  {
    /// <summary>
    /// Returns true if the view displays the route that hasn't been confirmed yet.
    /// </summary>
    bool IsPreview { get; }

    /// <summary>
    /// Sets the specified route to the view.
    /// </summary>
    void SetRoute(UnitRoute route, int timeToPass = 0);

    /// <summary>
    /// Updates the drawing of visible routes
    /// </summary>
    void UpdateVisibleRoutes();
  }
}
