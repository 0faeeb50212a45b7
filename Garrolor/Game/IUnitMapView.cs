using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  /// <summary>
  /// Map unit view with a head anchor, its UI frame and current animation state.
  /// </summary>
  public interface IUnitMapView : IUnitView
  {
    /// <summary>
    /// World coordinates look above game model.
    /// </summary>
    Vector3 OnHeadWorldPosition { get; }

    /// <summary>
    /// Interface of UI window from UiFrames.
    /// </summary>
    IUiUnitGroupFrame UiFrame { get; }

    /// <summary>
    /// Current resource animation.
    /// </summary>
    UnitAnimationStates CurrentAnimationState { get; }
  }
}
