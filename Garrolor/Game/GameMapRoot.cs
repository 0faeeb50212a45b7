/*
 * Builds the map view objects under a content root. Each method creates a named child GameObject,
 * attaches the view components to it, initializes them with the shared GameInfo and returns the
 * main component as an interface. The map component is initialized first, because the borders and
 * UI frames that follow take the map as an argument.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;
    using UnityEngine;

    public static class GameMapRoot
    {
        public static IGarrolorMapView InitializeGameMap(GameObject contentRootGo, GameInfo gameInfo)
        {
            var mapGo = contentRootGo.CreateChild("Map");

            var map = mapGo.AddComponent<GarrolorMap>();
            var borders = mapGo.AddComponent<GarrolorMapBorders>();
            var mapUiFrames = mapGo.AddComponent<GarrolorMapUiFrames>();

            // The map is handed the borders component before that component is initialized. The
            // borders and the UI frames then receive the map once it is already initialized.
            map.Initialize(gameInfo.Map, borders);
            borders.Initialize(gameInfo, map);
            mapUiFrames.Initialize(gameInfo, map);

            return map;
        }

        public static IGarrolorMapObjectManager InitializeGameMapObjectsManager(GameObject contentRootGo, IGarrolorMapView mapView, GameInfo gameInfo)
        {
            // The object manager gets its own "MapObjects" child, separate from the map child, and
            // reads tiles through the passed map view.
            var manager = contentRootGo.CreateChild("MapObjects").AddComponent<GarrolorMapObjectManager>();
            manager.Initialize(gameInfo, mapView);
            return manager;
        }

        /// <summary>
        /// The world variant adds no UI frames component. Its map takes the world UI instead of the
        /// borders.
        /// </summary>
        public static IGarrolorWorldMapView InitializeWorldMap(GameObject contentRootGo, GameInfo gameInfo, IWorldMapUi mapUi)
        {
            var mapGo = contentRootGo.CreateChild("Map");

            var map = mapGo.AddComponent<WorldGarrolorMap>();
            var borders = mapGo.AddComponent<WorldGarrolorMapBorders>();

            map.Initialize(gameInfo.Map, mapUi);
            borders.Initialize(gameInfo, map);
            return map;
        }
    }
}
