namespace Garrolor.Game
{
  /// <summary>
  /// Base of the Unit Managers: the view of the UnitManager.
  /// </summary>
  public interface IUnitViewManager : IMvcView<UnitManager>, IMvcView
  {
  }
}
