/*
 * Factory helpers that build the unit-related view managers under a content root object. Each
 * method creates a named child of contentRootGo, adds the manager component to it, initializes the
 * manager with the game info and map view, and returns it through its interface.
 */
using UnityEngine;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  public static class GameUnitsRoot
  {
    public static IUnitMapViewManager InitializeUnitGroupManager(GameObject contentRootGo, GameInfo gameInfo, IGarrolorMapView mapView)
    {
      var groupManager = contentRootGo.CreateChild("UnitGroup").AddComponent<UnitMapViewManager>();
      groupManager.Initialize(gameInfo, mapView);
      return groupManager;
    }

    public static IUnitTileViewManager InitializeUnitTileManager(GameObject contentRootGo, GameInfo gameInfo, IGarrolorMapView mapView)
    {
      var tileManager = contentRootGo.CreateChild("UnitsTile").AddComponent<UnitTileViewManager>();
      tileManager.Initialize(gameInfo, mapView);
      return tileManager;
    }

    /// <summary>
    /// Only the world unit manager also receives the world map UI, which it passes on to each view
    /// it creates.
    /// </summary>
    public static IWorldUnitViewManager InitializeWorldUnitManager(GameObject contentRootGo, GameInfo gameInfo, IGarrolorWorldMapView mapView, IWorldMapUi mapUi)
    {
      var groupManager = contentRootGo.CreateChild("Units").AddComponent<WorldUnitViewManager>();
      groupManager.Initialize(gameInfo, mapView, mapUi);
      return groupManager;
    }

    /// <summary>
    /// WorldRouteViewManager is internal, so callers get it only as its GameViewManager base.
    /// </summary>
    public static GameViewManager InitializeWorldRoutManager(GameObject contentRootGo, GameInfo gameInfo, IGarrolorWorldMapView mapView)
    {
      var routManager = contentRootGo.CreateChild("WorldRouts").AddComponent<WorldRouteViewManager>();
      routManager.Initialize(gameInfo, mapView);
      return routManager;
    }
  }
}
