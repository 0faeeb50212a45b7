/*
 * Base for unit view managers on the tile map. Views live under a "Units" object parented to the
 * map's objects transform. A unit group gets a view only when the game rules call it visible and
 * the map view currently shows its tile.
 */
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    internal abstract class GarrolorUnitViewManager<T> : UnitViewManager<T> where T : class, IUnitView
    {
        protected GameInfo _gameInfo;
        protected ITileMapView _mapView;

        /// <summary>
        /// The fields are set before the base Initialize call; CreateViewsRoot, UpdateViews and
        /// IsViewVisible all read them.
        /// </summary>
        protected void Initialize(GameInfo gameInfo, ITileMapView mapView)
        {
            _gameInfo = gameInfo;
            _mapView = mapView;
            Initialize(gameInfo.UnitManager);
        }

        protected override Transform CreateViewsRoot()
        {
            var root = new GameObject("Units").transform;
            root.SetParent(_mapView.ObjectsTransform, false);
            return root;
        }

        protected override bool UpdateViews()
        {
            // Walks every tile view the map currently holds and adds or updates the view of the
            // group standing on that tile.
            foreach (ITileView tileView in _mapView)
                AddOrUpdateViewOnTile(tileView.Model.Position);

            return true;
        }

        protected override bool IsViewVisible(GameView view)
        {
            var group = ((view as IUnitView)).Model;
            return IsGroupVisibleOnTile(group) && _mapView.ContainsView(group.Position);
        }

        protected virtual bool IsGroupVisibleOnTile(UnitGroup group)
        {
            return _gameInfo.Rules.IsGroupVisibleOnTile(_gameInfo, group);
        }

        protected void AddOrUpdateViewOnTile(TileId position)
        {
            var group = Model.Groups.SelectOne(position);
            if (IsGroupVisibleOnTile(group))
                AddOrUpdateView(group);
        }

        protected override void Dispose(bool disposing)
        {
            // Moves the Units root from the map's objects transform back under this manager before
            // base disposal.
            ViewsRoot.SetParent(transform, false);
            base.Dispose(disposing);
        }
    }
}
