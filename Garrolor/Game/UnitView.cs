using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  /// <summary>
  /// Base class of the Unit View.
  /// </summary>
  public abstract class UnitView : GameView<UnitGroup>, IUnitView
  {
    /// <summary>
    /// Does nothing here; subclasses supply their own refresh.
    /// </summary>
    protected override void OnUpdate() { }

    /// <summary>
    /// Null when the owning manager does not implement IUnitViewManager.
    /// </summary>
    public IUnitViewManager ViewManager => GetViewManager() as IUnitViewManager;

    public virtual TileId MapPosition => Model.Position;
  }
}
