using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  /// <summary>
  /// Base class of the Unit View.
  /// </summary>
  public interface IUnitView : IMvcView<UnitGroup>, IUnityGameView
  {
    IUnitViewManager ViewManager { get; }

    /// <summary>
    /// Tile the view sits on; UnitView defaults it to the model's position.
    /// </summary>
    TileId MapPosition { get; }
  }
}
