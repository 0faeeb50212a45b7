/*
 * Attaches one unit tile view under every tile view of the map, and keeps those views in step with
 * unit and group data. Initialize subscribes to map and group events and refreshes the tiles that
 * hold groups. The Enabled setter creates or destroys all unit tile views, while refresh paths
 * only update views that already exist. The class also caches a position for each unit id, which
 * the unit tile views can set and read, and lazily builds one shared point graph used for laying
 * out units inside a tile.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitTileViewManager : UnityMonoBehaviour, IUnitTileViewManager
    {
        private IGameUi _gameUi;
        private IGameResources _gameResources;

        private IGarrolorMapView _garrolorMapView;
        private GameInfo        _gameInfo;
        private UnitManager     _unitManager;
        private UnitGroupManager _unitGroups;

        private IUnitBattleUtils _unitTileUtils;

        /// <summary>
        /// Position cache keyed by unit id and compared with UnitRemoteId.EqualityComparer. The
        /// capacity of 60 only presizes it. It is emptied by ResetData and whenever the views are
        /// torn down.
        /// </summary>
        private readonly Dictionary<UnitRemoteId, Vector3> _tileUnitsPositions = new Dictionary<UnitRemoteId, Vector3>(60, UnitRemoteId.EqualityComparer);

        internal void Initialize(GameInfo gameInfo, IGarrolorMapView mapView)
        {
            _gameInfo = gameInfo;
            _unitManager = gameInfo.UnitManager;
            _unitGroups = _unitManager.Groups;
            _garrolorMapView = mapView;
            _gameResources = ResolveDependency<IGameResources>();
            _gameUi = ResolveDependency<IGameUi>();

            _garrolorMapView.Changed += OnDataChange;
            _garrolorMapView.ViewAdded += OnTileViewAdded;

            _unitGroups.ObjectRemoved += OnGroupRemoved;
            _unitGroups.ObjectChanged += OnGroupChange;
            _unitGroups.CollectionSynced += OnDataChange;
            _unitManager.CollectionSynced += OnDataChange;

            // Refreshes only tiles that already have a UnitTileView child. With no views yet,
            // UpdateView(TileId) finds nothing to update.
            foreach (var group in _unitGroups) 
                UpdateView(group.Position);
        }

        internal bool TryGetTileUnitPosition(UnitRemoteId unitId, out Vector3 position)
        {
            return _tileUnitsPositions.TryGetValue(unitId, out position);
        }

        /// <summary>
        /// Inserts a new entry or overwrites the existing one, so calling it twice for the same
        /// unit keeps only the latest position.
        /// </summary>
        internal void SetUnitPosition(UnitRemoteId unitId, Vector3 position)
        {
            if (_tileUnitsPositions.ContainsKey(unitId))
            {
                _tileUnitsPositions[unitId] = position;
            }
            else
            {
                _tileUnitsPositions.Add(unitId,position);
            }
        }

        /// <summary>
        /// Built on the first call and reused afterward. It holds 84 points in seven groups of 12,
        /// a center group and six groups around it. Each group has an inner ring at radius 0.45 and
        /// an outer ring at radius 0.7, each with six points.
        /// </summary>
        internal IUnitBattleUtils UnitTileBattleUtil
        {
            get
            {
                if (_unitTileUtils == null)
                {
                    Vector3[] points = new Vector3[84];            
                    bool[,] neighbors = new bool[84,84];

                    for (int i = 0; i < 6; ++i)
                    {
                        // Unit direction in the XZ plane at 60*i degrees. Sin gives x and cos
                        // gives z, so i=0 points along +Z.
                        Vector3 axis = new Vector3(Mathf.Sin(Mathf.Deg2Rad * 60 * i), 0, Mathf.Cos(Mathf.Deg2Rad * 60 * i));
                        points[i] = axis * 0.45f;
                        points[i + 6] = axis * 0.7f;

                        // Each inner point links to both ring neighbours with wraparound (0 links
                        // to 5) and to its outer point both ways. Outer points are not linked to
                        // each other.
                        neighbors[i,(i!=0)? i-1:5] = true;
                        neighbors[i,(i!=5)? i+1:0] = true;
                        neighbors[i,i+6] = true;
                        neighbors[i+6,i] = true;
                    }

                    for (int i = 1; i < 7; ++i)
                    {
                        // Group i takes indices i*12 through i*12+11. For i=6 that is 72 through
                        // 83, filling the 84 slots.
                        int j = i * 6 * 2;
                        // Dividing inner point i-1 by its radius 0.45 gives the unit direction.
                        // Scaling by 1.732 places the group center about sqrt(3) out along that
                        // direction.
                        Vector3 center = points[i-1] / 0.45f * 1.732f;

                        for (int l = 0; l < 6; ++l)
                        {
                            points[l + j] = points[l] + center;                    
                            points[l + 6 + j] = points[l + 6] + center;                            
                        
                            neighbors[j + l, ((l == 0) ? 5 : l - 1) + j] = true;
                            neighbors[j + l, ((l == 5) ? 0 : l + 1) + j] = true;
                            neighbors[j + l, l + 6 + j] = true;
                            neighbors[j + 6 + l, l + j] = true;
                        }
                        // Links the center group's outer point facing this group to the group's
                        // outer point facing back. For i=1, index 6 (direction 0) pairs with
                        // 3+12+6=21 (direction 3). For i=4, index 9 pairs with 0+48+6=54.
                        neighbors[i - 1 + 6, ((i < 4) ? i + 2 : i - 4) + j + 6] = true;
                        neighbors[((i < 4) ? i + 2 : i - 4) + j + 6, i - 1 + 6] = true;
                    }
                    _unitTileUtils = new UnitTileViewBattleUtil(points, neighbors, 0.05f);
                }
                return _unitTileUtils;
            }
        }

        /// <summary>
        /// Faces from the current tile's basement position toward the target tile's basement
        /// position, with Vector3.up as the up axis.
        /// </summary>
        internal Quaternion NewUnitRotation(TileId currentTile, TileId targetTile)
        {
            TileInfo currentTileInfo = _garrolorMapView.Model[currentTile];
            TileInfo targetTileInfo = _garrolorMapView.Model[targetTile];
            Vector3 currentPosition = UnityTileHelpers.CalcTileBasementPosition3d(currentTileInfo);
            
            Quaternion rotation = Quaternion.LookRotation(UnityTileHelpers.CalcTileBasementPosition3d(targetTileInfo) - currentPosition, Vector3.up);
            
            return rotation;
        }

        internal void ResetData()
        {
            _tileUnitsPositions.Clear();
        }

        #region MonoBehaviour

        private void OnDestroy()
        {
            _garrolorMapView.ViewAdded -= OnTileViewAdded;
            _garrolorMapView.Changed -= OnDataChange;

            _unitGroups.ObjectRemoved -= OnGroupRemoved;
            _unitGroups.ObjectChanged -= OnGroupChange;
            _unitGroups.CollectionSynced -= OnDataChange;
            _unitManager.CollectionSynced -= OnDataChange;

            _gameUi = null;
            _gameResources = null;

            _garrolorMapView = null;
            _gameInfo = null;
            _unitManager = null;
            _unitGroups = null;
        }

        #endregion // MonoBehaviour

        #region IUnitTileViewManager

        public IEnumerator GetEnumerator()
        {
            foreach (IGarrolorTileView tileView in _garrolorMapView)
            {
                foreach (var child in tileView.Children)
                {
                    if (child is UnitTileView)
                        yield return child as UnitTileView;
                }
            }
        }

        public UnitManager Model
        {
            get { return _unitManager; }
        }

        /// <summary>
        /// Acts only on a real change. Turning it off removes and destroys every unit tile view and
        /// clears the position cache. Turning it on creates one view per tile view. Unity's enabled
        /// flag is set last.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    if (value == false)
                        RealiseAllView();
                    else
                        AddViews();

                    enabled = value;
                }
            }
        }

        /// <summary>
        /// Does nothing while disabled. Otherwise it refreshes the first UnitTileView child of each
        /// tile. GetEnumerator, by contrast, yields every such child.
        /// </summary>
        public void UpdateView()
        {
            if (enabled)
            {
                foreach (IGarrolorTileView tileView in _garrolorMapView)
                {
                    UnitTileView unitTileView = null;
                    foreach (var child in tileView.Children)
                    {
                        if (child is UnitTileView)
                        {
                            unitTileView = child as UnitTileView;
                            break;
                        }
                    }

                    if (unitTileView != null)
                        unitTileView.UpdateView();
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds a view to every tile view without checking for one already there, which is why the
        /// Enabled setter only calls this on an off-to-on change.
        /// </summary>
        private void AddViews()
        {
            foreach (IGarrolorTileView tileView in _garrolorMapView)
            {
                var go = new GameObject("UnitTileView");
                UnitTileView view = go.AddComponent<UnitTileView>();
                view.Initialize(_unitManager, _gameInfo, _gameResources, _garrolorMapView, _gameUi, tileView.Model, this);
                tileView.Children.Add(view);
                view.UpdateView();
            }
        }

        private void UpdateView(TileId tileId)
        {
            if (_garrolorMapView.ContainsView(tileId))
            {
                IGarrolorTileView tileView = _garrolorMapView[tileId];
                foreach (var child in tileView.Children)
                {
                    if (child is UnitTileView)
                    {
                        (child as UnitTileView).UpdateView();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Any change to a group refreshes every tile, not only the group's tile, so moves update
        /// both the old and the new position.
        /// </summary>
        private void OnGroupChange(object sender, RemoteObjectEventArgs<UnitGroup> e)
        {
            UpdateView();
        }

        /// <summary>
        /// The removed group's last position is the only tile refreshed.
        /// </summary>
        private void OnGroupRemoved(object sender, RemoteObjectEventArgs<UnitGroup> e)
        {
            TileId position = e.Object.Position;
            UpdateView(position);
        }

        private void OnTileViewAdded(object sender, GameViewEventArgs<ITileView> e)
        {
            IGarrolorTileView tileView = e.View as IGarrolorTileView;
            // Tile views added while disabled get no unit view. They receive one when Enabled next
            // becomes true and AddViews runs.
            if (tileView != null && enabled)
            {
                var go = new GameObject("UnitTileView");
                UnitTileView view = go.AddComponent<UnitTileView>();
                view.Initialize(_unitManager, _gameInfo, _gameResources, _garrolorMapView, _gameUi, tileView.Model, this);
                tileView.Children.Add(view);
                view.UpdateView();
            }
        }
        private void OnDataChange(object sender, EventArgs e)
        {
            UpdateView();
        }

        private void RealiseAllView()
        {
            foreach (IGarrolorTileView tileView in _garrolorMapView)
            {
                UnitTileView unitTileView = null;
                foreach (var child in tileView.Children)
                {
                    if (child is UnitTileView)
                    {
                        unitTileView = child as UnitTileView;
                        break;
                    }
                }

                if (unitTileView != null)
                {
                    // The view is detached from the tile's children before it is disposed and its
                    // GameObject destroyed, so later loops over the children don't reach it.
                    tileView.Children.Remove(unitTileView);
                    unitTileView.Dispose();                    

                    Destroy(unitTileView.gameObject);
                }                
            }
            // Cached unit positions are dropped together with the views.
            _tileUnitsPositions.Clear();
        }
    }
}
