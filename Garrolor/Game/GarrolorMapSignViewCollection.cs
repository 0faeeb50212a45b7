/*
 * Concrete map-object collection that gives a view to every visible tile with a map sign. Each
 * view is a new game object on the "MapObject" layer carrying a GarrolorMapSignView initialized
 * with the map view.
 */
using PrineFen.Foundation.Unity;
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Represents the collection of views for IMapSignObject.
    /// </summary>
    /// <seealso cref="IGarrolorMapView"/>
    internal class GarrolorMapSignViewCollection : GarrolorMapObjectCollection<IMapSignObject>
    {
        protected override string GetName()
        {
            return "MapSignView";
        }

        protected override bool IsObjectVisible(TileInfo tile)
        {
            // Tiles without a MapSign fail this test, so UpdateViews disposes their unlocked
            // views.
            return tile.MapSign != null;
        }

        protected override GameObject CreateViewGameObject()
        {
            return new GameObject("MapSignView")
                {
                    layer = LayerMask.NameToLayer("MapObject")
                };
        }

        protected override GameView CreateView(GameObject go)
        {
            GarrolorMapSignView mapObject = go.AddComponent<GarrolorMapSignView>();
            mapObject.Initialize(MapView);
            return mapObject;
        }
    }
}
