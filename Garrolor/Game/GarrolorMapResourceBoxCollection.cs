/*
 * Chooses which tiles carry a resource box and creates the box views. A box shows only on the
 * player's own tiles that have a building other than the realm stronghold, whose storage meets the
 * rules' collection threshold, and only in the Normal display mode. The collection listens to unit
 * group changes and refreshes the box at the group's position, since group height affects where
 * the box sits.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using UnityEngine;

    internal class GarrolorMapResourceBoxCollection : GarrolorMapObjectCollection<IResourceBox>
    {
        #region Fields
        private UnitGroupManager _unitGroupManager;
        #endregion Fields

        #region Methods
        protected override string GetName()
        {
            return "ResourceBoxes";
        }

        protected override bool IsObjectVisible(TileInfo tile)
        {
            var gameInfo = GameInfo.Instance;
            var resources = gameInfo.RealmStats.GetStorage(tile.Position);
            // The null-conditional Building check together with HasBuilding guards the type test;
            // failing any condition hides the box in every display mode.
            if (tile.UserId == gameInfo.Player.Id && tile.HasBuilding && tile.Building?.Type != TileBuildingId.RealmStronghold  && gameInfo.Rules.IsResourcesEnoughToCollectStorage(tile.Building, resources))
            {
                return MapView.DisplayMode == GameViewModeId.Normal;
            }

            return false;
        }

        protected override GameObject CreateViewGameObject()
        {
            // Views use the "MapObject" layer.
            return new GameObject("ResourceBox") { layer = LayerMask.NameToLayer("MapObject") };
        }

        protected override GameView CreateView(GameObject go)
        {
            var result = go.AddComponent<GarrolorMapResourceBox>();
            result.Initialize(MapView);
            return result;
        }

        /// <summary>
        /// Subscribes before the base Initialize; Dispose removes this subscription only when
        /// disposing is true.
        /// </summary>
        internal void Initialize(IGarrolorMapView mapView, IGameResources gameResources, UnitGroupManager unitGroupManager)
        {
            _unitGroupManager = unitGroupManager;
            _unitGroupManager.ObjectChanged += UnitGroupChangeCallback;
            Initialize(mapView, gameResources);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _unitGroupManager.ObjectChanged -= UnitGroupChangeCallback;
                _unitGroupManager = null;
            }
        }

        /// <summary>
        /// The event object is a unit group despite the variable name; if no box view exists at its
        /// position, nothing happens.
        /// </summary>
        private void UnitGroupChangeCallback(object sender, RemoteObjectEventArgs<UnitGroup> remoteObjectEventArgs)
        {
            var map = remoteObjectEventArgs.Object;
            GetView(map.Position)?.UpdateView();
        }

        #endregion Methods
    }
}
