/*
 * Keeps a bonus-chest view on each map tile whose position holds a chest in the given chest
 * collection, and refreshes a tile's view when a chest there is added or removed. Initialize
 * stores the collection before the base initialization runs and then subscribes to its events.
 * Dispose unsubscribes from them.
 */
using UnityEngine;

using PrineFen.Foundation;


namespace Garrolor.Game
{
    /// <summary>
    /// Коллекция бонусных сундуков, находящихся на карте.
    /// </summary>
    internal class GarrolorMapBonusChestCollection : GarrolorMapObjectCollection<IBonusChestObject>
    {
        /// <summary>
        /// Коллекция серверных бонусных сундуков.
        /// </summary>
        private IBonusChestCollection _bonusChestCollection;



        internal void Initialize(IGarrolorMapView mapView, IGameResources gameResources, IBonusChestCollection bonusChestCollection)
        {
            _bonusChestCollection = bonusChestCollection;
            Initialize(mapView, gameResources);

            // Both events share one handler, which only asks the view at the chest's position, if
            // there is one, to update.
            _bonusChestCollection.ObjectRemoved += OnbonusChestAddedOrRemoved;
            _bonusChestCollection.ObjectAdded += OnbonusChestAddedOrRemoved;
        }

        protected override string GetName()
        {
            return "BonusChests";
        }

        protected override bool IsObjectVisible(TileInfo tile)
        {
            // The null-conditional makes every tile invisible while no chest collection has been
            // set.
            return (_bonusChestCollection?[tile.Position] != null);
        }

        protected override GameObject CreateViewGameObject()
        {
            // Chest objects are placed on the MapObject layer.
            return new GameObject("BonusChest") { layer = LayerMask.NameToLayer("MapObject") };
        }

        protected override GameView CreateView(GameObject go)
        {
            var mapObject = go.AddComponent<GarrolorMapBonusChest>();
            mapObject.Initialize(MapView);
            return mapObject;
        }

        protected override void Dispose(bool disposing)
        {
            _bonusChestCollection.ObjectRemoved -= OnbonusChestAddedOrRemoved;
            _bonusChestCollection.ObjectAdded -= OnbonusChestAddedOrRemoved;

            base.Dispose(disposing);
        }

        private void OnbonusChestAddedOrRemoved(object sender, RemoteObjectEventArgs<IBonusChest> e)
        {
            // When the chest's tile has no view, the null-conditional skips the update.
            MapView.GetView(e.Object.Position)?.UpdateView();
        }
    } // GarrolorMapBonusChestCollection
} // Garrolor.Game
