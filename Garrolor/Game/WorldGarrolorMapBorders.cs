/*
 * Draws coloured border segments along hex tile edges on the world map. Change events only set a
 * dirty flag, and Update rebuilds at most once per frame. A rebuild adds missing borders for each
 * tile view, then removes borders whose tile view is gone or whose edge no longer separates border
 * tiles. Each border is keyed by tile and side (0 to 5) and stores the owner relation at creation;
 * a relation change recreates it. User changes recolour existing borders in place.
 */
namespace Garrolor.Game
{
    using System.Collections.Generic;
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;
    using UnityEngine;

    internal class WorldGarrolorMapBorders : UnityMonoBehaviour
    {
        #region Fields

        #region Nested type: BorderId
        /// <summary>
        /// Identifies one edge: the tile plus its side index 0 to 5.
        /// </summary>
        private struct BorderId
        {
            public TileId TileId;
            public int SideId;

            public BorderId(TileId tileId, int sideId)
            {
                TileId = tileId;
                SideId = sideId;
            }

            public static IEqualityComparer<BorderId> EqualityComparer => _comparerInstance;

            private static IEqualityComparer<BorderId> _comparerInstance = new DefaultEqualityComparer();

            private class DefaultEqualityComparer : IEqualityComparer<BorderId>
            {
                public bool Equals(BorderId x, BorderId y)
                {
                    return x.TileId.Equals(y.TileId) && x.SideId == y.SideId;
                }

                public int GetHashCode(BorderId border)
                {
                    // Sums the two hashes; equal keys always get equal hashes, as the dictionary
                    // requires.
                    return border.TileId.GetHashCode() + border.SideId.GetHashCode();
                }
            }
        }
        #endregion

        #region Nested type: BorderInfo
        /// <summary>
        /// Pairs a border resource with the relation that was current when it was created;
        /// CheckIsChanged compares against this relation.
        /// </summary>
        private struct BorderInfo
        {
            public IUnityResource Border;
            public UserRelationTypeId Relation;

            public BorderInfo(IUnityResource border, UserRelationTypeId relation)
            {
                Border = border;
                Relation = relation;
            }

            public void Release()
            {
                Border.Dispose();
                Border = null;
            }
        }
        #endregion

        /// <summary>
        /// Uses the custom comparer so tile and side together form the key.
        /// </summary>
        private Dictionary<BorderId, BorderInfo> _borders = new Dictionary<BorderId, BorderInfo>(BorderId.EqualityComparer);
        private IGameResources _resourceManager;
        private GameInfo _gameInfo;
        private IGarrolorWorldMapView _mapView;
        private Transform _bordersRoot;
        #endregion Fields

        #region Methods
        internal void Initialize(GameInfo gameInfo, IGarrolorWorldMapView mapView)
        {
            // All borders hang under one "Borders" child of this object rather than under the tile
            // views.
            _bordersRoot = new GameObject("Borders").transform;
            _bordersRoot.SetParent(transform, false);
            _resourceManager = this.ResolveDependency<IGameResources>();
            _gameInfo = gameInfo;
            _mapView = mapView;
            _mapView.Changed += OnMapViewChanged;
            _gameInfo.TaskManager.Captures.ObjectAdded += OnMapViewChanged;
            _gameInfo.TaskManager.Captures.ObjectRemoved += OnMapViewChanged;
            _gameInfo.Map.ObjectChanged += OnMapObjectChanged;
			// Only removals of Stronghold upgrades mark the borders dirty.
			_gameInfo.TaskManager.RealmUpgrades.ObjectRemoved += OnRealmUpgradesObjectRemoved;
            _gameInfo.Users.ObjectChanged += OnUserChanged;
        }

        /// <summary>
        /// Adding runs before removal; removal then checks every stored border, including ones just
        /// added.
        /// </summary>
        public void RebuildBorders()
        {
            foreach (var tileView in _mapView)
            {
                AddBordersToTile(tileView);
            }
            RemoveUnusedBorders(_mapView);

        }

        /// <summary>
        /// Handlers only mark dirty, so a burst of events leads to a single rebuild in the next
        /// Update.
        /// </summary>
        private void OnMapViewChanged(object sender, System.EventArgs e)
        {
            _needUpdate = true;
        }

        private void OnMapObjectChanged(object sender, RemoteObjectEventArgs<TileInfo> e)
        {
            _needUpdate = true;
        }

		private void OnRealmUpgradesObjectRemoved(object sender, RemoteObjectEventArgs<RealmUpgrade> e)
        {
            if (e.Object.Type == RealmUpgradeId.Stronghold)
            {
                _needUpdate = true;
            }
        }

        private bool _needUpdate;

        private void Update()
        {
            if (_needUpdate)
            {
                // The flag is cleared before rebuilding, so events raised during the rebuild
                // schedule another pass on the next frame.
                _needUpdate = false;
                RebuildBorders();
            }
        }

        private void OnDestroy()
        {
            if (_mapView != null)
            {
                _mapView.Changed -= OnMapViewChanged;
                _mapView = null;
            }
            if (_gameInfo != null)
            {
                _gameInfo.TaskManager.Captures.ObjectAdded -= OnMapViewChanged;
                _gameInfo.TaskManager.Captures.ObjectRemoved -= OnMapViewChanged;
                _gameInfo.Map.ObjectChanged -= OnMapObjectChanged;
                _gameInfo.TaskManager.RealmUpgrades.ObjectRemoved -= OnRealmUpgradesObjectRemoved;
                _gameInfo.Users.ObjectChanged -= OnUserChanged;
                _gameInfo = null;
            }
        }

        private void RemoveUnusedBorders(IGarrolorWorldMapView mapView)
        {
            // Keys are collected first because the dictionary cannot be changed while it is being
            // enumerated.
            var itemsToRemove = new List<BorderId>();
            foreach (var item in _borders)
            {
                // The border is released when its tile no longer has a view.
                if (!mapView.ContainsView(item.Key.TileId))
                {
                    item.Value.Release();
                    itemsToRemove.Add(item.Key);
                }
                else
                {
                    var tile = mapView.Model[item.Key.TileId];
                    var neibour = mapView.Model.GetNeighbor(tile.Position, item.Key.SideId);
                    var relation = _gameInfo.Users.GetRelation(tile.UserId);
                    // The border is also released when the edge no longer separates border tiles
                    // under the map rules.
                    if (!_gameInfo.Map.IsBorderTiles(tile, neibour))
                    {
                        item.Value.Release();
                        itemsToRemove.Add(item.Key);
                    }
                }
            }
            foreach (var id in itemsToRemove)
            {
                _borders.Remove(id);
            }
        }

        private void AddBordersToTile(IGarrolorWorldTileView tileView)
        {
            var tileInfo = tileView.Model;

            // Only tiles that are neither water nor unreachable, have a type and have a nonzero
            // owner get borders; owner -1 passes this check and gets the neutral camp material.
            if (tileInfo.Type.IsNotWaterAndUnreachableTile() && tileInfo.Type != TileTypeId.None && tileInfo.UserId != 0)
            {
                // Six sides, one per hex neighbour; the side index also sets the border's
                // rotation.
                for (int i = 0; i < 6; i++)
                {
                    var neibour = _mapView.Model.GetNeighbor(tileInfo.Position, i);
                    var borderId = new BorderId(tileInfo.Position, i);
                    var hasBorderAndNotChanged = false;
                    BorderInfo borderInfo;
                    if (_borders.TryGetValue(borderId, out borderInfo))
                    {
                        hasBorderAndNotChanged = true;
                        // A stored border whose owner relation changed is released, so the check
                        // below can recreate it with the current relation.
                        if (CheckIsChanged(tileInfo, borderInfo))
                        {
                            borderInfo.Release();
                            _borders.Remove(borderId);
                            hasBorderAndNotChanged = false;
                        }
                    }

                    // A new border is created only where none is kept and the map says the two
                    // tiles form a border.
                    if (!hasBorderAndNotChanged && _gameInfo.Map.IsBorderTiles(tileInfo, neibour))
                    {
                        AddBorder(tileView, borderId, i);
                    }
                }
            }
        }

        private void AddBorder(IGarrolorWorldTileView tileView, BorderId borderId, int side)
        {
            var borderType = _resourceManager.GetWorldMapBorderTypeId();
            var border = _resourceManager.GetResource(borderType);

            var userId = tileView.Model.UserId;
            var relation = _gameInfo.Users.GetRelation(userId);

            SetupBorderColor(border.RootTransform.gameObject, tileView.Model);

            border.ParentTransform = _bordersRoot;
            // Raised 0.001 so the border sits just above the tile surface.
            border.Position = tileView.Position + new Vector3(0, 0.001f, 0);
            // Side 0 faces 90°, side 1 faces 150°, and so on up to side 5 at 390°, which is 30°.
            border.Rotation = Quaternion.Euler(0, 90 + side * 60, 0);

            // The relation is stored so a later rebuild can detect an owner relation change.
            var borderInfo = new BorderInfo(border, relation);

            _borders.Add(borderId, borderInfo);
        }

        private void SetupBorderColor(GameObject border, TileInfo tile)
        {
            MeshRenderer meshRender = border.GetComponent<MeshRenderer>();
            // Borders without a MeshRenderer keep their current material.
            if(meshRender != null)
            {
                meshRender.material = GetBorderMaterial(tile.UserId, tile.IsNeutralPalace);

            }
        }

        /// <summary>
        /// Only a relation change counts. Recolouring for the same relation is handled by
        /// OnUserChanged without recreating the border.
        /// </summary>
        private bool CheckIsChanged(TileInfo tileInfo, BorderInfo info)
        {
            var relation = _gameInfo.Users.GetRelation(tileInfo.UserId);
            if (relation != info.Relation)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Owner -1 gives the neutral camp material. A neutral palace whose relation is None gives
        /// the palace material. Every other case uses the material for the relation.
        /// </summary>
        Material GetBorderMaterial(int userId, bool isNeutralPalace)
        {
            if(userId == -1)
            {
                return _resourceManager.GetNeutralCampBorderMaterial();
            }
            else
            {
                var userRelation = _gameInfo.Users.GetRelation(userId);
                if(userRelation == UserRelationTypeId.None && isNeutralPalace)
                {
                    return _resourceManager.GetNeutralPalaceBorderMaterial();
                }

                return _resourceManager.GetBorderMaterial(userRelation);
            }
        }

        /// <summary>
        /// Changes to the player's own user are ignored. For any other user, borders on that user's
        /// tiles are recoloured in place. Their stored relation is left as it was, so a later
        /// rebuild still sees a relation change and recreates them.
        /// </summary>
        private void OnUserChanged(object sender, RemoteObjectEventArgs<IUserInfo> e)
        {
            var userInfo = e.Object;
            if (userInfo.Relation == UserRelationTypeId.Self)
            {
                return;
            }

            foreach (var borderInfo in _borders)
            {
                var tileId = borderInfo.Key.TileId;
                var tile = _gameInfo.Map.GetValue(tileId);
                // Tiles missing from the map are skipped.
                if (tile != null && tile.UserId == userInfo.Id)
                {
                    SetupBorderColor(borderInfo.Value.Border.RootTransform.gameObject, tile);
                }
            }
        }
        #endregion Methods
    }
}
