/*
 * Drives the world map UI. It sets its display mode from the player's state, builds capital and
 * unit frames under the top layer, and fills a tile info panel with coordinates and a description.
 * ShowTileInfo chooses the description from the tile and any unit group on it, then a coroutine
 * trims the text frame by frame until it fits. The class also serves as its own frames interface.
 */
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class WorldMapUi : BaseUiController, ISharedGameUi,
        IWorldMapUi, IWorldUi_Frames
    {
        [SerializeField, Header("WorldMap")]
        private WorldMapCapitalFrame _capitalFrame = null;

        [SerializeField]
        private Text _descriptionTileText = null;

        [SerializeField]
        private Text _coordinatesTileText = null;

        [SerializeField]
        private WorldMapUnitFrame _unitFrame = null;


        public void Initialize(GameUiInitData initData)
        {
            Initialize(initData.MainCamera, initData.SharedUi);
            // Only an active player gets an enabled UI; every other state disables it.
            SetDisplayMode(initData.Player.State == UserStateId.Active ? UiDisplayMode.Enable : UiDisplayMode.Disable);

            // Until a tile is shown, the description field holds the localized coordinates label.
            _descriptionTileText.text = "world_map.coordinates_text".Localized();
        }

        public IWorldUi_Frames WorldMapFrames
        {
            get { return this; }
        }

        public void ShowTileInfo(TileId tileId)
        {
            GameInfo gameInfo = GameInfo.Instance;
            TileInfo tileInfo = gameInfo.Map[tileId];

            // try to get group on the current position
            UnitGroup group = gameInfo.UnitManager.Groups.SelectOne(tileId);

            string description = MessageHelpers.GetLocalizedTileName(tileInfo.Type);

            // Priority order is ridge, fortress bonus point, bonus chest, owned tile, then a group
            // on the tile; the first match wins, and otherwise the tile-type name stays. Known
            // users are checked before the player, and an owner found in neither keeps the
            // tile-type name.
            if (tileInfo.RidgeId > 0)
            {
                description = "game.tiles.ridge.name".Localized();
            }
            else if (tileInfo.BuildingType == TileBuildingId.FortressBonusPoint)
            {
                description = MessageHelpers.GetLocalizedBuildingName(tileInfo.BuildingType, tileInfo.Building.Level);
            }
            else if (tileInfo.BonusChest != null)
            {
                description = "game.tiles.bounus_chest.name".Localized();
            }
            else if (tileInfo.UserId != 0)
            {
                if (gameInfo.Users.ContainsKey(tileInfo.UserId))
                {
                    description = gameInfo.Users[tileInfo.UserId].Name;
                }
                else if (gameInfo.Player.Id == tileInfo.UserId)
                {
                    description = gameInfo.Player.Name;
                }
            }
            else if (group != null)
            {
                if (gameInfo.Users.ContainsKey(group.UserId))
                {
                    description = gameInfo.Users[group.UserId].Name;
                }
                else if (gameInfo.Player.Id == group.UserId)
                {
                    description = gameInfo.Player.Name;
                }
                else if (group.IsBandits)
                {
                    description = "users.bandits".Localized();
                }
            }

            _coordinatesTileText.text = tileId.ToString();
            _descriptionTileText.text = description;
            // Forces a layout pass so that preferredWidth reflects the new text before the
            // overflow check reads it.
            Canvas.ForceUpdateCanvases();
            StartCoroutine(MakeEllipsisIfTextIsOverflow(_descriptionTileText));
        }

        public IUiCapitalFrame CreateCapitalFrame(Transform anchor)
        {
            var framePrefab = Instantiate(_capitalFrame);
            // Each call instantiates a copy of the prefab field and parents it under the top layer
            // root with the given anchor.
            framePrefab.Initialize(this, GetLayerRoot(UiLayerId.Top), anchor);
            return framePrefab;
        }

        public IUiUnitFrame CreateUnitFrame(Transform anchor)
        {
            var frame = Instantiate(_unitFrame);
            frame.Initialize(this, GetLayerRoot(UiLayerId.Top), anchor);
            return frame;
        }

        private IEnumerator MakeEllipsisIfTextIsOverflow(Text uiText)
        {
            // Runs only on overflow. Each pass waits a frame, drops the last four characters and
            // appends "...", a net loss of one character, so "Northern Fortress" becomes "Northern
            // Fort..." and then "Northern For..." until the text is narrower than its rect.
            if (_descriptionTileText.preferredWidth > _descriptionTileText.rectTransform.rect.width)
            {
                while (_descriptionTileText.preferredWidth >= _descriptionTileText.rectTransform.rect.width)
                {
                    yield return null;
                    _descriptionTileText.text =  _descriptionTileText.text.Substring(0, _descriptionTileText.text.Length - 4) + "...";
                    Canvas.ForceUpdateCanvases();
                }
            }
        }
    }
}
