/*
 * World-map tile view. Initialize must run before updates: it stores the resources and UI and adds
 * a mesh collider on the "Tile" layer. Each OnUpdate reapplies the model: it picks a basement
 * resource from tile type, seed and stronghold and camp flags, shows a capital frame for other
 * users' strongholds, attaches map sign and bonus chest resources, and restores selection. The
 * sign, chest and selection are parented under the basement. ReleaseBasement disposes them
 * together with it, and the next update recreates them.
 */
namespace Garrolor.Game
{
    using System;
    using UnityEngine;
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;

    internal class WorldGarrolor : GarrolorView, IGarrolorWorldTileView
    {
        internal void Initialize(IGameResources gameResources, IWorldMapUi mapUi)
        {
            _gameResources = gameResources;
            _mapUi = mapUi;
            gameObject.AddComponent<MeshCollider>().sharedMesh = _gameResources.WorldTileMesh;
            gameObject.layer = LayerMask.NameToLayer("Tile");
        }

        public override void SetSelection(bool value)
        {
            // Acts only when the requested state differs from whether a selection resource exists,
            // so repeated calls do nothing.
            if (value != (_selection != null))
            {
                if (value)
                {
                    _selection = _gameResources.GetResource(_gameResources.GetObjectTypeId(ObjectTypeId.WorldGarrolorSelection));
                    // Keeps local placement under the basement and copies its rotation; a basement
                    // must already exist.
                    _selection.RootTransform.SetParent(_basement.RootTransform, false);
                    _selection.Rotation = _basement.Rotation;
                }
                else
                {
                    _selection?.Dispose();
                    _selection = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // ReleaseBasement also frees the sign, chest and selection; the capital frame is not a
            // basement child and is freed separately.
            ReleaseBasement();
            if (_capitalFrame != null)
            {
                _capitalFrame.Dispose();
                _capitalFrame = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            UpdateGarrolor(Model);
        }

        /// <summary>
        /// Basement comes first because the objects and the selection are parented to it and must
        /// be rebuilt after a basement swap.
        /// </summary>
        private void UpdateGarrolor(TileInfo tile)
        {
            ApplyTileBasement(tile);
            ApplyFrames(tile);
            ApplyObjects(tile);
            ApplyTileSelection(tile);
        }

        private void ApplyTileSelection(TileInfo tile)
        {
            // Restores the selection after a basement swap disposed it, while this tile is still
            // the selected one.
            if (_selection == null && MapView.SelectedTileId == tile.Position)
            {
                SetSelection(true);
            }
        }

        private void ApplyTileBasement(TileInfo tile)
        {
            // Disabled tiles ignore their own type and use NonActive. The seed and the stronghold
            // and neutral-camp flags also feed the chosen resource type.
            var resourceType = _gameResources.GetTileWorldTypeId(tile.IsEnabled ? tile.Type : TileTypeId.NonActive, tile.Seed, tile.IsStronghold, tile.IsNeturalCamp);
            // The basement is replaced only when the resource type changes. The swap also frees
            // the sign, chest and selection, which ApplyObjects and ApplyTileSelection recreate
            // later in the same update.
            if (_basement == null || _basement.TypeId != resourceType)
            {
                ReleaseBasement();
                _basement = _gameResources.GetResource(resourceType);
                if (_basement != null)
                {
                    _basement.ParentTransform = transform;
                    _basement.Position = Vector3.zero;
                }
            }
        }

        private void ApplyFrames(TileInfo tile)
        {
            // Only strongholds owned by another user get a capital frame; all other tiles drop any
            // existing frame.
            if (tile.IsStronghold && tile.UserId != GameInfo.Instance.Player.Id)
            {
                var ownerInfo = GameInfo.Instance.Users.GetValue(tile.UserId);
                if (ownerInfo != null)
                {
                    // The frame is created once and then has its emblem, name and layout refreshed
                    // on every update.
                    if (_capitalFrame == null) _capitalFrame = _mapUi.WorldMapFrames.CreateCapitalFrame(transform);
                    _capitalFrame.SetUserIcon(_gameResources.UserEmblems[ownerInfo.EmblemId]);
                    _capitalFrame.SetUserName(ownerInfo.Name);
                    _capitalFrame.UpdateFrame();
                }
                else
                {
                    if (_capitalFrame != null)
                    {
                        _capitalFrame.Dispose();
                        _capitalFrame = null;
                    }
                }
            }
            else
            {
                if (_capitalFrame != null)
                {
                    _capitalFrame.Dispose();
                    _capitalFrame = null;
                }
            }
        }

        private void ApplyObjects(TileInfo tile)
        {
            ApplyMapSign(tile);
            ApplyBonusChest(tile);
        }

        private void ApplyBonusChest(TileInfo tile)
        {
            // The chest resource exists exactly while the model has a bonus chest: it is created
            // on first sight and disposed when the chest is gone.
            if (tile.BonusChest != null)
            {
                if (_bonusChest == null)
                {
                    _bonusChest = _gameResources.GetResource(_gameResources.GetObjectTypeId(ObjectTypeId.WorldBonusChest));
                    _bonusChest.RootTransform.SetParent(_basement.RootTransform, false);
                    _bonusChest.Rotation = _basement.Rotation;
                }
            }
            else
            {
                if (_bonusChest != null)
                {
                    _bonusChest.Dispose();
                    _bonusChest = null;
                }
            }
        }

        private void ApplyMapSign(TileInfo tile)
        {
            // The map sign follows the same lifecycle as the bonus chest, driven by the tile's
            // MapSign.
            if(tile.MapSign != null)
            {
                if(_mapSign == null)
                {
                    _mapSign = _gameResources.GetResource(_gameResources.GetObjectTypeId(ObjectTypeId.WorldHexRelationSign));
                    _mapSign.RootTransform.SetParent(_basement.RootTransform, false);
                    _mapSign.Rotation = _basement.Rotation;
                }
            }
            else
            {
                if(_mapSign != null)
                {
                    _mapSign.Dispose();
                    _mapSign = null;
                }
            }
        }

        /// <summary>
        /// Frees every basement-parented resource and leaves all of them null, so later Apply calls
        /// recreate whatever the model still needs.
        /// </summary>
        private void ReleaseBasement()
        {
            if (_basement != null)
            {
                _basement.Dispose();
                _basement = null;
            }
            if (_bonusChest != null)
            {
                _bonusChest.Dispose();
                _bonusChest = null;
            }
            if (_mapSign != null)
            {
                _mapSign.Dispose();
                _mapSign = null;
            }
            if (_selection != null)
            {
                _selection.Dispose();
                _selection = null;
            }
        }

        private IGameResources _gameResources;
        private IWorldMapUi _mapUi;
        /// <summary>
        /// Selection, map sign and bonus chest are children of _basement; each field is null when
        /// that object is not shown.
        /// </summary>
        private IUnityResource _selection;
        private IUnityResource _basement;
        private IUnityResource _mapSign;
        private IUnityResource _bonusChest;
        private IUiCapitalFrame _capitalFrame;
    }
}
