/*
 * Holds the center tile and radius of an action range, and shows a range item on every tile within
 * that distance of the center. SetNewDamageRange stores both values before asking the base to
 * update, so visibility checks and each item's CreateResources read the new range through
 * CenterTileId and Radius.
 */
using UnityEngine;

using PrineFen.Foundation;

namespace Garrolor.Game
{
    /// <summary>
    /// Коллекция элементов отображения радиуса действия.
    /// </summary>
    internal class GarrolorMapRangeItemCollection : GarrolorMapObjectCollection<IMapRangeItem>, IMapRange
    {
        /// <summary>
        /// Radius starts at zero, so no tile is visible until SetNewDamageRange sets a positive
        /// radius.
        /// </summary>
        private TileId _centerTileId;
        private int _radius;



        /// <summary>
        /// Позиция, относительно которой создается радиус действия.
        /// </summary>
        internal TileId CenterTileId
        { get { return _centerTileId; } }

        /// <summary>
        /// Радиус действия.
        /// </summary>
        internal int Radius
        { get { return _radius; } }

        /// <summary>
        /// Устанавливает новый радиус действия.
        /// </summary>
        /// <param name="center">Центр для отчета.</param>
        /// <param name="radius">Радиус действия.</param>
        public void SetNewDamageRange(TileId center, int radius)
        {
            _centerTileId = center;
            _radius = radius;

            base.UpdateView();
        }

        protected override string GetName()
        {
            return "ActionRadius";
        }

        protected override bool IsObjectVisible(TileInfo tile)
        {
            // With center C and radius 2, a tile two steps from C is shown and one three steps
            // away is not. A radius of 0 or an invalid center hides every tile.
            bool result = ((_radius > 0) &&
                           (_centerTileId != TileId.Invalid) &&
                           (tile.Position.GetDistance(_centerTileId) <= _radius));
            return result;
        }

        protected override GameObject CreateViewGameObject()
        {
            return new GameObject("ActionRadiusObject");
        }

        protected override GameView CreateView(GameObject go)
        {
            var mapObject = go.AddComponent<GarrolorMapRangeItem>();
            mapObject.Initialize(MapView);
            return mapObject;
        }
    } // GarrolorMapRangeItemCollection
} // Garrolor.Game
