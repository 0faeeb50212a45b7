/*
 * Fills the road upgrade popup for a tile whose RoadsLevel runs from 0, meaning no road, to 10,
 * the maximum. Initialize runs its steps in a fixed order: InitializeResources sets the upgrade
 * button's interactable flag from affordability, and InitializeButtons then combines it with the
 * stronghold-level and builder checks, so those two steps must stay in that order. The parent
 * state calls Initialize again on sync events. Button clicks are forwarded to the parent state.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class UpgradeRoadDialogBehaviour : GarrolorBehaviour<UpgradeRoadsDialogState>
    {
        #region Fields
        [Header("Content")]
        [SerializeField]
        private UpgradeDialogHeaderBehaviour _header;
        [SerializeField]
        private Text _descriptionText;
        [SerializeField]
        private Image _previewImage;
        [SerializeField]
        private ResourceValueBehaviour[] _resources;
        [SerializeField]
        private ResourceValueBehaviour _upgradeTime;
        [SerializeField]
        private CharacteristicUiData _moveSpeed;
        [SerializeField]
        private GameObject _warningMessagePanel;
        [SerializeField]
        private Text _warningText;

        [SerializeField]
        private GameObject _buttonsPanel;
        [SerializeField]
        private GameObject _resourcesPanel;
        [Header("Buttons")]
        [SerializeField]
        private Button _upgradeButton;
        [SerializeField]
        private Text _upgradeButtonText;
        [SerializeField]
        private Button _destroyButton;
        [SerializeField]
        private Text _destroyButtonText;

        [Header("Road Icons")]
        [SerializeField]
        private Sprite[] _roadIcons;
        #endregion


        #region Event handling
        public void OnUpgradeButtonClicked()
        {
            ParentState.UpgradeRoads();
        }

        public void OnDestroyButtonClick()
        {
            ParentState.DestroyRoad();
        }
        #endregion

        #region Public methods
        public void Initialize(TileInfo tile, GameInfo gameInfo)
        {
            var gameRules = gameInfo.Rules;
            var realmInfo = gameInfo.Player.Realm;


            InitializeStaticText();
            InitializeCharacteristics(tile, gameRules, realmInfo);
            InitializeNameAndDescription(tile);
            InitializePreviewImage(tile);
            InitializeResources(tile, gameInfo);
            InitializeButtons(tile, gameInfo);
        }
        #endregion

        #region Private methods

        private void InitializeStaticText()
        {
            _destroyButtonText.text = Localized("buttons.destroy").ToUpper();
        }

        /// <summary>
        /// Compares the move speed at the current level with the speed one level up, capped at 10.
        /// At level 10 both reads use level 10, so the difference is 0.
        /// </summary>
        private void InitializeCharacteristics(TileInfo tile, GameRules gameRules, IUserRealmInfo realmInfo)
        {
            var currentMoveSpeed = gameRules.GetTileMoveSpeed(realmInfo, tile, tile.RoadsLevel);
            var maxMoveSpeed = gameRules.GetTileMoveSpeed(realmInfo, tile, Mathf.Min(tile.RoadsLevel + 1, 10));

            var nextMoveSpeedDiferrence = maxMoveSpeed - currentMoveSpeed;

            _moveSpeed.DescriptionText.text = Localized("building_characteristics.move_speed");
            _moveSpeed.ValueText.text = currentMoveSpeed.ToString();
            // The current value is hidden when the speed is 0.
            _moveSpeed.ValueText.gameObject.SetActive(currentMoveSpeed > 0 );
            _moveSpeed.NextLevelValueText.text = string.Format("+{0}", nextMoveSpeedDiferrence);
            // The "+difference" text shows below level 10 only when the next level is faster, and
            // it always shows at level 0.
            _moveSpeed.NextLevelValueText.gameObject.SetActive((tile.RoadsLevel < 10 && nextMoveSpeedDiferrence > 0) || tile.RoadsLevel == 0);

        }

        private void InitializeNameAndDescription(TileInfo tile)
        {

            // Level 0 renders as 1. At level 0 or 10 the header shows the roads title with that
            // level; otherwise it shows the next level, so level 3 shows 4.
            int renderLevel = Mathf.Clamp(tile.RoadsLevel, 1, 10);
            bool isMaxLevel = renderLevel == 10 || tile.RoadsLevel == 0;

            if (tile.RoadsLevel == 0)
            {
                _descriptionText.text = Localized("game.roads_desc_zero_level");
            }
            else if (tile.RoadsLevel == 10)
            {
                _descriptionText.text = Localized("game.roads_desc_max_level");
            }
            else
            {
                _descriptionText.text = Localized("game.roads_desc");
            }

            if (isMaxLevel)
            {
                _header.Initialize(Localized("game.roads"), renderLevel);
            }
            else
            {
                _header.Initialize(renderLevel + 1);
            }
        }

        private void InitializePreviewImage(TileInfo tile)
        {
            // Level 0 uses icon 0, and level 10 reuses icon 9, so at least ten icons are expected.
            _previewImage.sprite = _roadIcons[Mathf.Min(9, tile.RoadsLevel)];
        }

        /// <summary>
        /// Runs only below level 10 and prices the next level. If any resource falls short, canBuy
        /// becomes false and the upgrade button is disabled.
        /// </summary>
        private void InitializeResources(TileInfo tile, GameInfo gameInfo)
        {
            if (tile.RoadsLevel < 10)
            {
                var gameRules = gameInfo.Rules;
                var playerStats = gameInfo.RealmStats;
                var upgradeCosts = gameRules.GetRoadsCosts(tile.RoadsLevel + 1);
                var basePrice = upgradeCosts.Price.BasePrice;

                bool canBuy = true;

                _upgradeTime.SetValue(MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(upgradeCosts.UpgradeTime)), true);

                // Each price entry fills the widget at the same index, and widgets past the price
                // count are hidden. Price entries beyond the number of widgets are not checked.
                for (int i = 0; i < _resources.Length; i++)
                {
                    var resRoot = _resources[i];
                    if (i < basePrice.Count)
                    {
                        var currentVal = basePrice[i];
                        bool hasResources = currentVal.Value <= playerStats.Resources[currentVal.Type];
                        canBuy &= hasResources;

                        resRoot.SetValue(currentVal.Value, hasResources);
                        resRoot.Root.SetActive(true);
                    }
                    else
                    {
                        resRoot.Root.SetActive(false);
                    }
                }

                _upgradeButton.interactable = canBuy;
            }
        }

        /// <summary>
        /// Below level 10, an upgrade also needs a road level under the capital building's level
        /// and at least one free builder. For example, with a stronghold at level 3 and roads at
        /// level 3, the limit warning shows 4.
        /// </summary>
        private void InitializeButtons(TileInfo tile, GameInfo gameInfo)
        {
            bool maxLevel = tile.RoadsLevel == 10;
            bool zeroLevel = tile.RoadsLevel == 0;

            if (!maxLevel)
            {
                var capitalTile = gameInfo.Map.CapitalTile;
                var strongholdLevel = capitalTile.Building.Level;

                bool canBuild = tile.RoadsLevel < strongholdLevel;
                bool hasBuilders = gameInfo.RealmStats.AvailableBuilders > 0;

                bool upgradeEnabled = canBuild && hasBuilders;
                // The &= keeps the affordability result from InitializeResources, so either check
                // alone can disable the button.
                _upgradeButton.interactable &= upgradeEnabled;

                // When either check fails, the warning panel shows; the stronghold-level message
                // takes precedence over the builders message.
                _warningMessagePanel.SetActive(!upgradeEnabled);

                if (!canBuild)
                {
                    _warningText.text = string.Format(Localized("upgrades.upgrade_limit_message"),
                                                              tile.RoadsLevel + 1);
                }
                else
                {
                    _warningText.text = Localized("upgrades.upgrade_builders_limit_message");
                }

                // A blocked upgrade hides every cost row; otherwise each row keeps the visibility
                // that InitializeResources gave it.
                for (int i = 0; i < _resources.Length; i++)
                {
                    var targetRes = _resources[i].Root;
                    targetRes.SetActive(upgradeEnabled && targetRes.activeSelf);
                }
            }

            _resourcesPanel.SetActive(!maxLevel);
            _destroyButton.gameObject.SetActive(!zeroLevel);
            _upgradeButton.gameObject.SetActive(!maxLevel);

            // At level 0 the button builds a road instead of upgrading one.
            _upgradeButtonText.text = zeroLevel ? Localized("building_actions.building").ToUpper()
                                                : Localized("building_actions.upgrading").ToUpper();
        }
        #endregion
    }
}
