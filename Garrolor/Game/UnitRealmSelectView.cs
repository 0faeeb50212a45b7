/*
 * Displays the candidate realm area around a chosen center tile. Spots go on the center, on its
 * six neighbours and on a second ring of passable tiles. Each spot is colored by whether the rules
 * accept that tile for the player's realm. SetRealmLocation rebuilds the spots when the center
 * changes and recolors them on every call. A null center hides the view, and Update hides it when
 * the player leaves the SelectRealmPosition state.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitRealmSelectView : UnityGameViewBehaviour, IUnitRealmSelectView
    {
        private static readonly Vector3 _tileOffset = new Vector3(0.0f, 0.05f);
        
        /// <summary>
        /// One displayed spot: its resource object, the renderer whose material UpdateView
        /// switches, the white or gray material it shows when valid, and the tile it marks.
        /// </summary>
        private struct RealmPointsData
        {
            public IUnityResource ResourceObject;
            public MeshRenderer   MeshRenderer;
            public Material       DefaultMaterial;

            public TileId         Position;
            
            public RealmPointsData(IUnityResource resourceObject, MeshRenderer renderer, Material defaultMaterial, TileId position)
            {
                ResourceObject  = resourceObject;
                MeshRenderer    = renderer;
                DefaultMaterial = defaultMaterial;
                Position        = position;
            }

            public void Dispose()
            {
                ResourceObject.Dispose();
            }
        }

        private GameInfo                             _gameInfo;
        private IGameResources                       _gameResources;
        private TileInfo                             _centerRealmTile;
        /// <summary>
        /// Spots made by the current CreateTileView; released and refilled whenever the center tile
        /// changes.
        /// </summary>
        private List<RealmPointsData>                _realmPoints;

        #region Initialization
        internal void Initialize(GameInfo gameInfo, IGameResources gameResources)
        {
            _gameInfo        = gameInfo;
            _gameResources   = gameResources;
            _realmPoints     = new List<RealmPointsData>();
        }
        #endregion

        #region Public
        public void SetRealmLocation(TileInfo tile)
        {
            // Reference comparison: the same TileInfo instance keeps the existing spots, but
            // UpdateView below still runs, so the colors follow the current rules.
            if(!ReferenceEquals(_centerRealmTile, tile))
            {
                _centerRealmTile= tile;
                DisposeRealmPoints();
                
                if (!ReferenceEquals(_centerRealmTile, null))
                {
                    CreateTileView();
                }
            }

            UpdateView();
            
            gameObject.SetActive(!ReferenceEquals(_centerRealmTile, null));
        }

        public void UpdateView()
        {
            if (_centerRealmTile != null)
            {
                GameRules gr   = _gameInfo.Rules;
                TileId    tile = _centerRealmTile.Position;
                int       id   = _gameInfo.Player.Id;

                foreach (var item in _realmPoints)
                {
                    // The rules decide per spot from the center tile, the spot's tile and the
                    // local player id. A rejected spot shows the red material instead of its
                    // default.
                    bool possible = gr.IsValidRealmTile(_gameInfo, tile, item.Position, id);
                    item.MeshRenderer.material = (possible) ?
                                                        item.DefaultMaterial :
                                                        _gameResources.GetRealmSelectMaterial(RealmSelectPointMaterialTypeId.RedColor);
                }
            }
        }
        #endregion

        #region Cleanup

        protected override void Dispose(bool disposing)
        {
            DisposeRealmPoints();
            _centerRealmTile = null;
        }

        #endregion
        
        #region Helpers

        private void Update()
        {
            // After deactivation Unity no longer calls Update, so only SetRealmLocation turns the
            // view back on.
            if (_gameInfo != null && _gameInfo.Player.State != UserStateId.SelectRealmPosition)
                gameObject.SetActive(false);
        }

        private void DisposeRealmPoints()
        {
            for (int idx = 0; idx < _realmPoints.Count; idx++)
            {
                _realmPoints[idx].Dispose();
            }

            _realmPoints.Clear();
        }

        private void CreateTileView()
        {
            CreateTileSpot(_centerRealmTile);
            TileMap map = _gameInfo.Map;
            // For each of the six directions, this places the direct neighbour and then the two
            // tiles reached from that neighbour in directions idx and (idx + 1) % 6. For example,
            // idx 5 looks at directions 5 and 0. That gives up to 19 spots counting the center.
            for (int idx = 0; idx < 6; idx++)
            {
                TileInfo neighbour;
                TileId neighbourId = TileHelpers.GetTileNeighborId(_centerRealmTile.Position, idx);
                if (map.TryGetValue(neighbourId, out neighbour))
                {
                    CreateTileSpot(neighbour);
                }

                for (int i = idx; i < idx + 2; i++)
                {
                    // The outer lookup starts from the neighbour's id even when that neighbour
                    // tile is not in the map.
                    TileId outerNeighbourId = TileHelpers.GetTileNeighborId(neighbourId, i % 6);
                    if (map.TryGetValue(outerNeighbourId, out neighbour))
                    {
                        CreateTileSpot(neighbour, false);
                    }
                }
            }
        }

        private void CreateTileSpot(TileInfo tile, bool isInerCircle = true)
        {
            // Inner-ring tiles always qualify, while outer tiles qualify only when passable.
            // Mountains are skipped in both rings.
            if (isInerCircle || tile.IsPassable)
            {
                if (tile.Type != TileTypeId.Mountains)
                {
                    Vector3 tileBasementSpot = UnityTileHelpers.CalcTileBasementPosition3d(_gameInfo.Map, tile.Position);
                    Vector3 pos              = transform.parent.TransformPoint(tileBasementSpot + _tileOffset);

                    var const21Id = _gameResources.GetObjectTypeId(ObjectTypeId.ConstView22x13);
                    var resourseSpot = _gameResources.GetResource(const21Id);
                    var materialComp = resourseSpot.RootTransform.GetComponent<MeshRenderer>();

                    // The chosen material is only stored here. UpdateView, which SetRealmLocation
                    // calls right after building, is what assigns it to the renderer.
                    var mat =  isInerCircle ? 
                            _gameResources.GetRealmSelectMaterial(RealmSelectPointMaterialTypeId.WhiteColor)
                            : _gameResources.GetRealmSelectMaterial(RealmSelectPointMaterialTypeId.GrayColor);

                    resourseSpot.ParentTransform                = gameObject.transform;
                    resourseSpot.RootTransform.position = pos;

                    _realmPoints.Add(new RealmPointsData()
                                     {
                                         Position = tile.Position,
                                         MeshRenderer = materialComp,
                                         ResourceObject = resourseSpot,
                                         DefaultMaterial = mat
                                     });
                }
            }
        }
        #endregion
    }
}
