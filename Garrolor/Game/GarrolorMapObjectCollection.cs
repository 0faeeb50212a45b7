/*
 * Base for collections that keep one view per visible map tile passing a subclass test, keyed by
 * the hash code of the tile position. Initialize stores the map view and resources, names the game
 * object, and then calls the base Initialize. UpdateViews walks the visible tile views and adds or
 * refreshes views for qualifying tiles. It disposes views on other tiles unless they are locked.
 * Views are placed under the map's objects transform.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Precondition;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Represents the collection of views for IMapObject.
    /// </summary>
    /// <seealso cref="IGarrolorMapView"/>
    internal abstract class GarrolorMapObjectCollection<T> : GameViewManager<T>, IMapObjectCollection<T>
        where T : class, IMapObject
    {
        #region Private_Fields
        
        private IGarrolorMapView _mapView;
        private IGameResources _gameResources;

        #endregion

        #region Properties

        /// <summary>
        /// The visible map view.
        /// </summary>
        internal IGarrolorMapView MapView { get { return _mapView; } }
        /// <summary>
        /// The Game Resources.
        /// </summary>
        internal IGameResources GameResources { get { return _gameResources; } }

        #endregion


        #region Methods

        internal void Initialize(IGarrolorMapView mapView, IGameResources gameResources)
        {
            _mapView = mapView;
            _gameResources = gameResources;
            // _mapView and _gameResources are set before this line; CreateViewsRoot, IsViewVisible
            // and UpdateViews all dereference _mapView.
            gameObject.name = GetName();
            base.Initialize();
        }
        
        protected override bool UpdateViews()
        {
            // update nessesary map objects
            foreach(IGarrolorTileView tileView in _mapView)
            {
                TileInfo tileInfo = tileView.Model;
                
                if (IsObjectVisible(tileInfo))
                {
                    // The key is Position.GetHashCode(), and GetView and the indexer look views up
                    // the same way.
                    AddOrUpdateView(tileInfo.Position.GetHashCode(), tileInfo);
                }
                else
                {
                    GameView view;
                    
                    if (TryGetView(tileInfo.Position.GetHashCode(), out view))
                    {
                        // A locked view is kept even after its tile no longer qualifies.
                        if (view.IsLocked == false)
                            view.Dispose();
                    }
                }
            }
            
            // Returns true in every case.
            return true;
        }

        protected override Transform CreateViewsRoot()
        {
            Transform transform = new GameObject(GetName()).transform;
            
            // With false as the second argument, SetParent keeps the local position, rotation and
            // scale rather than the world ones.
            transform.SetParent(_mapView.ObjectsTransform, false);

            return transform;
        }

        protected override bool IsViewVisible(GameView view)
        {
            IMapObject mapObject = view as IMapObject;

            // A view that does not implement IMapObject counts as not visible.
            return mapObject != null && _mapView.ContainsView(mapObject.MapPosition);
        }

        /// <summary>
        /// Returns visible map object.
        /// </summary>
        public T this[TileId position] { get { return GetViewUnsafe(position.GetHashCode()) as T; } }

        /// <summary>
        /// Returns null when no view exists, while the indexer goes through GetViewUnsafe.
        /// </summary>
        public T GetView(TileId position)
        {
            GameView view;

            return TryGetView(position.GetHashCode(), out view) ? view as T : null;
        }

        protected abstract string GetName();
        protected abstract bool IsObjectVisible(TileInfo tile);

        #endregion        
    }
}
