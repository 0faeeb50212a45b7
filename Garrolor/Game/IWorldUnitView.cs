namespace Garrolor.Game
{
  /// <summary>
  /// Unit view on world map.
  /// </summary>
  public interface IWorldUnitView : IUnitView
  {
  }

  /// <summary>
  /// Unit Manager of the world map.
  /// </summary>
  public interface IWorldUnitViewManager : IUnitViewManager<IWorldUnitView>
  {
  }
}
