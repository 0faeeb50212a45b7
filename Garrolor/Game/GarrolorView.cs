/*
 * Places one tile view from its TileInfo model, and exposes its map view, bounds and vertex
 * positions through ITileView. OnReset names the object after the tile position. OnUpdate places
 * and rotates the object and recomputes the local bounds that LocalBounds and WorldBounds return.
 */
using UnityEngine;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    /// <summary>
    /// Представление тайла на Unity.
    /// </summary>
    internal class GarrolorView : GameView<TileInfo>, ITileView
    {
        #region Fields

        private Bounds _localBounds;

        #endregion // Fields



        #region Properties

        protected GarrolorMapView MapViewEx
        {
            get { return GetViewManager() as GarrolorMapView; }
        }

        #endregion // Properties



        #region Methods

        protected override void OnReset(object arg)
        {
            base.OnReset(arg);

            // Pooled views are renamed on each reset, so the scene object's name matches the tile
            // it currently shows.
            name = "Tile_" + Model.Position.ToString();
        }

        protected override void OnUpdate()
        {
            transform.localPosition = UnityTileHelpers.CalcTilePosition3d(Model);
            // Every tile gets the same 30-degree turn about the vertical axis.
            transform.localRotation = Quaternion.Euler(0.0f, 30.0f, 0.0f);
            // The bounds are centered on the local position. Their size comes from the tile width
            // and 2.0, converted by Tile2UnityPosition with height 2.0.
            _localBounds = new Bounds(transform.localPosition, UnityTileHelpers.Tile2UnityPosition(new Vector2(TileHelpers.TileWidth, 2.0f), 2.0f));
        }

        protected override void OnFrameUpdate()
        {
        }

        #endregion


        #region ITileView members

        public ITileMapView MapView
        {
            get { return GetViewManager() as ITileMapView; }
        }

        public Bounds LocalBounds
        {
            get { return _localBounds; }
        }

        public Bounds WorldBounds
        {
            // World bounds reuse the local size at the world position, so no parent scale is
            // applied.
            get { return new Bounds(transform.position, _localBounds.size); }
        }

        public Vector3 GetVertexPosition(byte vertexId)
        {
            Vector2 center;
            Model.CalcVertexPosition(vertexId, out center.x, out center.y);

            // Vertices are placed 2.0 above the tile's local height.
            return UnityTileHelpers.Tile2UnityPosition(center, transform.localPosition.y + 2.0f);
        }

        /// <summary>
        /// Устанавливает признак того, что тайл выбран на карте.
        /// </summary>
        /// <param name="value">true - тайл выбран; иначе, false.</param>
        public virtual void SetSelection(bool value)
        { }

        #endregion // ITileView members
    } // GarrolorView
} // Garrolor.Game
