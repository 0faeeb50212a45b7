/*
 * Shows one route marker on the world map for a single tile of a UnitRoute. The tile's place in
 * the route picks the marker kind: the current waypoint, the final tile, or any other tile. Hex
 * neighbour sides of the adjacent route tiles pick which resource to use and how to rotate it.
 * Update rebuilds the marker under the same parent when that kind has changed.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;

namespace Garrolor.Game
{
    class WorldRouteWaypoint : Disposable
    {
        private enum WaypointType
        {
            First,
            Middle,
            Last
        }

        private IGameResources _gameResources;
        private UnitRoute _route;
        private Int32 _tileIndex;
        private WaypointType _viewType;
        private IUnityResource _resource;

        public WorldRouteWaypoint(IGameResources gameResources, UnitRoute route, Int32 index, Transform parrent)
        {
            _gameResources = gameResources;
            _route = route;
            _tileIndex = index;
            CreateView(parrent);
        }

        /// <summary>
        /// Rebuilds only when the kind has changed. The old parent is read before DisposeView
        /// clears _resource.
        /// </summary>
        public void Update()
        {
            if (_viewType != GetWaypointType())
            {
                Transform t = _resource.ParentTransform;
                DisposeView();
                CreateView(t);
            }
        }

        protected override void Dispose(bool disposing)
        {
            DisposeView();
            _route = null;
            _gameResources = null;
        }

        private void CreateView(Transform parrent)
        {
            _viewType = GetWaypointType();
            TileId tile = _route[_tileIndex].Position;

            Int32 resourceType = 0; Int32 neighbourSide = 0;
            switch (_viewType)
            {
                case WaypointType.First: 
                    TileId nextTile = _route[_tileIndex + 1].Position;
                    Int32 side = TileHelpers.GetTileNeighborSideId(tile, nextTile);

                    resourceType = _gameResources.GetWorldMapRouteTypeId(0);
                    neighbourSide = side;
                    break;
                case WaypointType.Middle:
                    TileId backTile = _route[_tileIndex - 1].Position;
                    nextTile = _route[_tileIndex + 1].Position;
                    Int32 backSide = TileHelpers.GetTileNeighborSideId(tile, backTile);
                    Int32 frontSide = TileHelpers.GetTileNeighborSideId(tile, nextTile);
 
                    // diff is the side count from entry to exit, 0..5, and shift folds it to the
                    // shorter turn, 0..3. With back 1 and front 5, diff is 4 and shift is 2.
                    // Because shift differs from diff, the front side sets the rotation. With back
                    // 0 and front 3, diff and shift are both 3, so the back side is used.
                    Int32 diff = ((frontSide - backSide + 6) % 6);
                    Int32 center = 3;
                    Int32 shift = center - Mathf.Abs(diff - center);
                    Int32 turn = ((shift == diff) ? backSide : frontSide);

                    resourceType = _gameResources.GetWorldMapRouteTypeId(shift);
                    neighbourSide = turn;
                    break;
                case WaypointType.Last:
                    // Index 0 is also the last tile only on a one-tile route. That tile has no
                    // previous tile, so its side stays 0.
                    if (_tileIndex == 0)
                    {
                        resourceType = _gameResources.GetWorldMapRouteTypeId(0);
                        break;
                    }
                    backTile = _route[_tileIndex - 1].Position;
                    Int32 backSide_ = TileHelpers.GetTileNeighborSideId(tile, backTile);

                    resourceType = _gameResources.GetWorldMapRouteTypeId(0);
                    neighbourSide = backSide_;
                    break;
            }

            _resource = _gameResources.GetResource(resourceType);
            _resource.RootTransform.SetParent(parrent, false);
            _resource.Position = GetPosition(tile);
            // Each hex side is 60 degrees, offset by -90. For example, side 2 gives a yaw of 30
            // degrees.
            _resource.Rotation = Quaternion.Euler(0, neighbourSide * 60 - 90, 0);
        }

        private Vector3 GetPosition(TileId position)
        {
            Vector2 pos = Vector2.zero;
            // Takes the 2D position relative to TileId.Zero and lifts it to the default tile
            // height.
            TileHelpers.GetTilePosition2d(position, TileId.Zero, out pos.x, out pos.y);
            return UnityTileHelpers.Tile2UnityPosition(pos, UnityTileHelpers.DefaultTileY);
        }

        private void DisposeView()
        {
            if (_resource != null)
            {
                // The marker is detached before it is disposed, and the field is set to null, so a
                // second call does nothing.
                _resource.RootTransform.SetParent(null, false);
                _resource.Dispose();
                _resource = null;
            }
        }

        /// <summary>
        /// Last is checked before First, so a current waypoint on the final tile counts as Last.
        /// Every other index, including indices before the current waypoint, counts as Middle.
        /// </summary>
        private WaypointType GetWaypointType()
        {
            if (_route.Count - 1 == _tileIndex)
                return WaypointType.Last;

            if (_route.CurrentWaypointIndex == _tileIndex)
                return WaypointType.First;

            return WaypointType.Middle;
        }
    }
}
