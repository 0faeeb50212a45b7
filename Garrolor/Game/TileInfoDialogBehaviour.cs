/*
 * Fills the tile info popup from a TileInfo: the coordinates, a name, description and image picked
 * by the kind of tile, and up to Characteristics.Length resource rows. Initialize writes the
 * default header text first, so a bonus chest can later replace it. Tile icons come from the
 * serialized sprites in TileInfoDialogUiData, and resource icons come from the parent state's
 * GameResources.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class TileInfoDialogBehaviour : GarrolorBehaviour<TileInfoDialogState>
    {
        [SerializeField]
        private TileInfoDialogUiData _uiData;

        #region UI Initialization
        /// <summary>
        /// The header text must be set before SetupTileNameAndDescription runs, because the bonus
        /// chest branch there replaces it.
        /// </summary>
        public void Initialize(TileInfo tileInfo)
        {
            _uiData.CharacteristicUiDataHeder.text = Localized("tile_characteristics.produces");

            _uiData.TileCoordinatesText.text = tileInfo.Position.ToString();

            SetupTileNameAndDescription(tileInfo);
            SetupCharacteristics(tileInfo);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The order of precedence is a neutral camp with a building, then a stronghold, then a
        /// tile with a ridge, then the plain tile type. A bonus chest afterwards replaces the name,
        /// description and header but keeps the image.
        /// </summary>
        private void SetupTileNameAndDescription(TileInfo tileInfo)
        {
            if (tileInfo.IsNeturalCamp && tileInfo.HasBuilding)
            {
                _uiData.TileNameText.text = MessageHelpers.GetLocalizedNeturalCampName(tileInfo.Building.Level);
                _uiData.TileDescriptionText.text = MessageHelpers.GetLocalizedNeturalCampDescription(tileInfo.Building.Level);
                // Camp levels start at 1: level 1 uses Sprites[0], and level n uses Sprites[n -
                // 1].
                _uiData.TileImage.sprite = _uiData.Sprites[tileInfo.Building.Level - 1];
                // Returning here means a neutral camp with a building never shows the bonus chest
                // texts.
                return;
            }
            else if (tileInfo.IsStronghold)
            {
                _uiData.TileNameText.text = Localized("game.tiles.stronghold.name");
                _uiData.TileDescriptionText.text = Localized("game.tiles.stronghold.description");
                // Because isStronghold is true, GetTileIcon returns CapitalIcon, and the Water
                // argument plays no part.
                _uiData.TileImage.sprite = GetTileIcon(TileTypeId.Water, tileInfo.IsStronghold);
            }
            else
            {
                // Any non-zero RidgeId shows the tile as Ridge, whatever its Type is.
                TileTypeId type = tileInfo.RidgeId != 0 ? TileTypeId.Ridge : tileInfo.Type;
                _uiData.TileNameText.text = MessageHelpers.GetLocalizedTileName(type);
                _uiData.TileDescriptionText.text = MessageHelpers.GetLocalizedTileDescription(type);
                _uiData.TileImage.sprite = GetTileIcon(type, tileInfo.IsStronghold);
            }

            if(tileInfo.BonusChest != null)
            {
                _uiData.ChestImageGameobject.SetActive(true);
                _uiData.TileNameText.text = Localized("game.tiles.bounus_chest.name");
                _uiData.TileDescriptionText.text = Localized("game.tiles.bounus_chest.description");
                _uiData.CharacteristicUiDataHeder.text = Localized("game.tiles.bounus_chest.rewards_title");
            }
        }

        /// <summary>
        /// A stronghold always gets CapitalIcon. A type with no case here returns null, which
        /// leaves the Image without a sprite.
        /// </summary>
        private Sprite GetTileIcon(TileTypeId target,bool isStronghold)
        {
            if(isStronghold == true) return _uiData.CapitalIcon;

            switch(target)
            {
                case TileTypeId.Forest: return _uiData.ForestIcon;
                case TileTypeId.Desert: return _uiData.DesertIcon;
                case TileTypeId.FarmingLand: return _uiData.FarmingLandIcon;
                case TileTypeId.Hills: return _uiData.HillsIcon;
                case TileTypeId.Jungle: return _uiData.JungleIcon;
                case TileTypeId.Mountains: return _uiData.MountainsIcon;
                case TileTypeId.Ridge: return _uiData.RidgeIcon;
                case TileTypeId.Swamp: return _uiData.SwampIcon;
                case TileTypeId.Water: return _uiData.WaterIcon;
                default: break;
            }

            return null;
        }

        private Sprite GetResourceIcon(ResourceTypeId resourcetype)
        {
            return ParentState.GameResources.GetResourceIcon(resourcetype);
        }

        /// <summary>
        /// Picks how many resource rows to show. Ridges and water get none. Strongholds and neutral
        /// camps get one row holding ResourceTypeId's default value. Bonus chests get one such row
        /// and also switch on the additional rewards panel. Every other tile lists the deposits
        /// from the game rules.
        /// </summary>
        private void SetupCharacteristics(TileInfo tileInfo)
        {
            var tileType = tileInfo.Type;

            bool hasCharacteristics = false;

            ResourceTypeId[] resourceTypes;
            if (tileInfo.RidgeId != 0 || tileType == TileTypeId.Ridge || tileType == TileTypeId.Water)
            {
                resourceTypes = new ResourceTypeId[0];
            }
            else if(tileInfo.IsStronghold || tileInfo.IsNeturalCamp)
            {
                resourceTypes = new ResourceTypeId[1];
            }
            else if(tileInfo.BonusChest != null)
            {
                resourceTypes = new ResourceTypeId[1];

                _uiData.AdditionalRewardsRoot.SetActive(true);
                _uiData.AddititonalRewardsName.text = Localized("game.tiles.bounus_chest.additional_reward_title");
            }
            else
            {
                var rules = GameInfo.Instance.Rules;
                resourceTypes = rules.GetTileDeposits(tileType);
            }

            if (resourceTypes != null)
            {
                // Shows at most as many rows as there are slots; for example, 3 slots and 5
                // deposits give 3 rows. Slots past the count are left as they were.
                for (int i = 0; i < Mathf.Min(_uiData.Characteristics.Length, resourceTypes.Length); i++)
                {
                    _uiData.Characteristics[i].Root.SetActive(true);
                    _uiData.Characteristics[i].DescriptionText.text = MessageHelpers.GetLocalizedResourceTypeName(resourceTypes[i]);
                    _uiData.Characteristics[i].Icon.sprite = GetResourceIcon(resourceTypes[i]);
                    hasCharacteristics = true;
                }
            }

            // The whole characteristics block is hidden when no row was filled, including when the
            // deposits are null or empty.
            _uiData.CharacteristicUiDataGo.SetActive(hasCharacteristics);
        }
        #endregion

        #region Inner types
        [System.Serializable]
        public class TileInfoDialogUiData
        {
            public GameObject ChestImageGameobject;
            public RectTransform BackgroundTransform;

            public Text TileCoordinatesText;

            // Header
            public Text TileNameText;

            public Text TileDescriptionText;
            public Image TileImage;
            public GameObject CharacteristicUiDataGo;

            // CharacteristicUiData
            public Text CharacteristicUiDataHeder;
            public CharacteristicUiData[] Characteristics;

            public GameObject EmptyTileRoot;

            [Header("Tiles icons")]
            public Sprite ForestIcon;
            public Sprite DesertIcon;
            public Sprite FarmingLandIcon;
            public Sprite HillsIcon;
            public Sprite JungleIcon;
            public Sprite MountainsIcon;
            public Sprite RidgeIcon;
            public Sprite SwampIcon;
            public Sprite WaterIcon;
            public Sprite CapitalIcon;

            [Header("Icons")]
            public Sprite[] Sprites;

            [Header("Chest data")]
            public GameObject AdditionalRewardsRoot;
            public Text AddititonalRewardsName;
        }
        #endregion
    }
}
