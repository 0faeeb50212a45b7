/*
 * Base component that keeps UI frames keyed by TileId. Initialize caches the game info and map
 * view, resolves the UI and resources, and subscribes to events. Each Unity Update releases all
 * frames while the map has an active view. Otherwise it lets the subclass release stale frames and
 * then create new ones. Tile view removal releases that tile's frame, and OnDestroy detaches the
 * handlers.
 */
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal abstract partial class MapUiFrameCollection<T> : UnityMonoBehaviour where T : IUnityUiFrame
    {
        //--------------------------------------------------------------------------------------------------------------------------------

        private Dictionary<TileId, T> _uiFrames = new Dictionary<TileId, T>(256, TileId.EqualityComparer);
        /// <summary>
        /// This is scratch space that subclasses share, for example to collect keys before
        /// releasing them. Users clear it before filling it.
        /// </summary>
        private List<TileId> _tmpFrames = new List<TileId>(16);

        /// <summary>
        /// Set by Initialize. Update dereferences _mapView, so Initialize must run before the first
        /// Update.
        /// </summary>
        private IGarrolorMapView _mapView;
        private IGameUi _gameUi;
        private IGameResources _gameResources;
        private GameInfo _gameInfo;

        //--------------------------------------------------------------------------------------------------------------------------------

        protected GameInfo GameInfo
        {
            get
            {
                return _gameInfo;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------
        
        protected IGameUi GameUi
        {
            get
            {
                return _gameUi;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected IGarrolorMapView MapView
        {
            get
            {
                return _mapView;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------
        
        protected IGameResources GameResources
        {
            get
            {
                return _gameResources;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected Dictionary<TileId, T>.KeyCollection Keys
        {
            get
            {
                return _uiFrames.Keys;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected List<TileId> TempFrames
        {
            get
            {
                return _tmpFrames;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected T this[TileId framePosition]
        {
            get
            {
                // Throws KeyNotFoundException for a missing key, so callers check Contains first.
                return _uiFrames[framePosition];
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------
        
        internal virtual void Initialize(GameInfo gameInfo, IGarrolorMapView mapView)
        {
            _gameInfo = gameInfo;
            _mapView = mapView;
            _gameUi = ResolveDependency<IGameUi>();
            _gameResources = ResolveDependency<IGameResources>();
            
            // Called last so that overrides see every field already assigned.
            SubscribeEvents();
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected virtual void SubscribeEvents()
        {
            _mapView.ViewRemoved += OnGarrolorTileViewRemoved;
        }

        //--------------------------------------------------------------------------------------------------------------------------------
        
        protected virtual void UnsubscribeEvents()
        {
            _mapView.ViewRemoved -= OnGarrolorTileViewRemoved;
        }

        //--------------------------------------------------------------------------------------------------------------------------------
        
        protected void AddFrame(TileId framePosition, T frame)
        {
            // Dictionary.Add throws on a duplicate key, so callers check Contains first. The new
            // frame is refreshed immediately.
            _uiFrames.Add(framePosition, frame);
            frame.UpdateFrame();
        }

        //--------------------------------------------------------------------------------------------------------------------------------
        
        protected bool Contains(TileId framePosition)
        {
            return _uiFrames.ContainsKey(framePosition);
        }
       
        //--------------------------------------------------------------------------------------------------------------------------------
        
        protected T GetFrame(TileId framePosition)
        {
            // Like the indexer, this throws when the key is absent.
            return _uiFrames[framePosition];
        }


        //--------------------------------------------------------------------------------------------------------------------------------
        
        protected abstract void UpdateFrames();
        protected abstract void ReleaseInvisibleFrames();

        //--------------------------------------------------------------------------------------------------------------------------------
        
        private void Update()
        {
            // While an active view is open, every frame is released and none are created. Frames
            // come back on the first Update after ActiveView becomes null again.
            if (_mapView.ActiveView != null)
            {
                ReleaseAllFrames();
                return;
            }
            
            // Stale frames are released before UpdateFrames runs, so a released tile can be
            // rebuilt in the same pass.
            ReleaseInvisibleFrames();
            UpdateFrames();
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void OnDestroy()
        {
            // Detaches handlers so the events don't keep calling into a destroyed component.
            UnsubscribeEvents();
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void OnGarrolorTileViewRemoved(object sender, GameViewEventArgs<ITileView> e)
        {
            // The frame is released under the removed tile's model position, the same TileId that
            // frames are stored under.
            ReleaseFrame(e.View.Model.Position);
        }

        //--------------------------------------------------------------------------------------------------------------------------------
    }
}
