/*
 * Shows one building choice in the build dialog and keeps its lock, price and button state in step
 * with the player's balance. Initialize copies the settings out of InitializeData, fills the limit
 * text, name, preview, build time and tooltip, and sets one icon per price entry.
 * UpdatePriceVisualization then runs once from Initialize and again every frame from Update. Each
 * run it checks free builders and each price entry against the shared RealmStatistics, and
 * switches the button, sprites and tooltip. A click is passed to the parent dialog only if the
 * latest check passed.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;
using System;

namespace Garrolor.Game {
    public class CreateBuildingContentElementBehaviour : MonoBehaviour {

        /// <summary>
        /// Format for the limit label, filled as built count then maximum, for example "2/3".
        /// </summary>
        private const string _buildingLimitPattern = "{0}/{1}";

        [SerializeField] private Sprite _enabledSprite;
        [SerializeField] private Sprite _disableSprite;
        [SerializeField] private ResourceValueBehaviour[] _requaredResources;
        [SerializeField] private GameObject _lockObject;
        [SerializeField] private Button _button;
        [SerializeField] private ResourceValueBehaviour _createTime;
        [SerializeField] private Text _name;
        [SerializeField] private Image _previewImage;
        [SerializeField] private TooltipController _tooltip;
        [SerializeField] private Text _buildingLimit;
        [SerializeField] private Text _needLevelPalaceText;
        private TileBuildingId _buildingType;
        private int _buildingLevel;
        private TileTypeId _tileType;
        private CreateBuildingDialogBehaviour _parent;
        private RealmStatistics _userBalance;
        private ResourceArray _price;
        private bool _enabled;
        private bool _isOutOfBuildingsLimit;
        /// <summary>
        /// Starts true and is recomputed on every price update, so OnButtonClicked reads the result
        /// of the last frame.
        /// </summary>
        private bool _isResourcesEnough = true;

        /// <summary>
        /// Exposes the element's button so tutorial code can point at it.
        /// </summary>
        [Tutorial]
        public Button ClickArea {
            get { return _button; }
        }

        public void Initialize(InitializeData initializeData) {
            // Image lookups go through the parent dialog's state, so Parent must be set in the
            // data.
            IGameResources resources = initializeData.Parent.ParentState.GameResources;
            string inactiveTooltipText = String.Empty;
            string localizedBuildingName = MessageHelpers.GetLocalizedBuildingName(initializeData.BuildingType);

            _parent = initializeData.Parent;
            _buildingType = initializeData.BuildingType;
            _buildingLevel = initializeData.BuildingLevel;
            _enabled = initializeData.Enabled;
            _userBalance = initializeData.UserBalance;
            _price = initializeData.CreateCost.Price.BasePrice;
            _tileType = initializeData.TileType;
            // When MaxBuildings is 0, any count of 0 or more counts as out of limit, for example 0
            // >= 0.
            _isOutOfBuildingsLimit = initializeData.BuidlingsTotal >= initializeData.MaxBuildings;
            // A maximum of 0 skips the count label. The palace hint is then shown only if a level
            // that raises the limit was given (anything above -1).
            if (initializeData.MaxBuildings != 0)
            {
                _buildingLimit.text = string.Format(_buildingLimitPattern, initializeData.BuidlingsTotal, initializeData.MaxBuildings);
                // The labels are turned on only when the count equals the maximum exactly, for
                // example 3 of 3. Below that, only the label text is set and its visibility is
                // left as it was.
                if (initializeData.BuidlingsTotal == initializeData.MaxBuildings)
                {
                    _buildingLimit.gameObject.SetActive(true);
                    _needLevelPalaceText.gameObject.SetActive(true);
                    // When a higher palace level raises the limit, the hint names that level.
                    // Otherwise it repeats the hard build limit for this building.
                    if (initializeData.CanBuildMoreThanMaxBuildings)
                    {
                        _needLevelPalaceText.text = string.Format(UnityExtensions.Localized("upgrades.upgrade_palace_to_build_more"), initializeData.NearPalaceLevelToBuildMore);
                    }
                    else
                    {
                        _needLevelPalaceText.text = string.Format(UnityExtensions.Localized("upgrades.build_limit_message"), MessageHelpers.GetLocalizedBuildingName(_buildingType), initializeData.MaxBuildings);
                    }
                }
            }
            else if (initializeData.NearPalaceLevelToBuildMore > -1)
            {
                _buildingLimit.gameObject.SetActive(false);
                _needLevelPalaceText.gameObject.SetActive(true);
                _needLevelPalaceText.text = string.Format(UnityExtensions.Localized("upgrades.need_palace_level_pattern"), initializeData.NearPalaceLevelToBuildMore);
            }
            _name.text = localizedBuildingName;
            // The preview level is clamped to the range 1 to MaxBuildingLevel, so a level of 0
            // shows the level 1 image.
            _previewImage.sprite = resources.GetBuildingPreviewImage(_buildingType, Mathf.Clamp(_buildingLevel, 1, GameConstants.MaxBuildingLevel));
            // UpgradeTime is read as seconds before it is turned into localized text.
            _createTime.SetValue(MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(initializeData.CreateCost.UpgradeTime)));
            // Disabled elements get a fixed tooltip text here, chosen by why they are disabled.
            // Enabled elements get their tooltip from UpdatePriceVisualization.
            if (!_enabled) {
                // At the limit, the time, lock and price rows are hidden, so the tooltip alone
                // explains the state.
                if (_isOutOfBuildingsLimit)
                {
                    _createTime.gameObject.SetActive(false);
                    _lockObject.gameObject.SetActive(false);
                    foreach (ResourceValueBehaviour behaviour in _requaredResources)
                    {
                        behaviour.gameObject.SetActive(false);
                    }
                    inactiveTooltipText = string.Format(UnityExtensions.Localized("upgrades.build_limit_message"), MessageHelpers.GetLocalizedBuildingName(_buildingType), initializeData.MaxBuildings);
                    if (initializeData.CanBuildMoreThanMaxBuildings)
                    {
                        string inforaceMsg = string.Format(UnityExtensions.Localized("upgrades.upgrade_palace_message"), MessageHelpers.GetLocalizedBuildingName(TileBuildingId.Palace));
                        inactiveTooltipText = string.Format("{0} {1}", inactiveTooltipText, inforaceMsg);
                    }
                }
                else
                {
                    // Not at the limit, so the tooltip says that the building does not match this
                    // tile type.
                    inactiveTooltipText = string.Format(UnityExtensions.Localized("upgrades.upgrades_building_not_match_tile"), MessageHelpers.GetLocalizedBuildingName(_buildingType), MessageHelpers.GetLocalizedTileName(_tileType));
                }
            }
            // An enabled element sets an empty text here. It may be replaced each frame by a
            // builder or resource message.
            _tooltip.LocalizeTextId = inactiveTooltipText;

            // Price entries map to slots by index. With 4 slots and a price of 2 entries, slots 2
            // and 3 are hidden and slots 0 and 1 get icons.
            for (int i = 0; i < _requaredResources.Length; i++) {
                if (i >= _price.Count) {
                    _requaredResources[i].Root.SetActive(false);
                } else {
                    _requaredResources[i].Icon.sprite = resources.GetResourceIcon(_price[i].Type);
                }
            }

            UpdatePriceVisualization();
        }

        /// <summary>
        /// Forwards the click only if the last check found a free builder and enough of every
        /// resource.
        /// </summary>
        public void OnButtonClicked() {
            if (_isResourcesEnough) {
                _parent.OnCreateBuildingClicked(_buildingType, _buildingLevel);
            }
        }

        public void OnInfoClicked() {
            _parent.OnShowInfoDialogClicked(_buildingType, _buildingLevel);
        }

        private void Update() {
            UpdatePriceVisualization();
        }

        /// <summary>
        /// Computes affordability in two steps. It starts from whether a builder is free, then ANDs
        /// in each price entry, and each slot is coloured as enough or not as it goes. For example,
        /// with 1 free builder, wood 50/40 and stone 10/20, the result is false and the stone slot
        /// shows as lacking.
        /// </summary>
        private void UpdatePriceVisualization() {
            bool builderReady = _userBalance.AvailableBuilders > 0;

            _isResourcesEnough = builderReady;
            // Stops at whichever is shorter, the price or the slot array, so extra entries in
            // either are ignored.
            for (int i = 0; i < _price.Count && i < _requaredResources.Length; i++) {
                ResourceValue price = _price[i];
                bool isResourceEnough = _userBalance.Resources[price.Type] >= price.Value;

                _isResourcesEnough &= isResourceEnough;

                _requaredResources[i].SetValue(price.Value, isResourceEnough);
            }

            // The builder message wins over the resource message when both apply. When everything
            // is affordable, the tooltip text is left as it was, but the tooltip is turned off
            // below.
            if (_enabled) {
                if (!builderReady) {
                    _tooltip.LocalizeTextId = "upgrades.upgrade_builders_limit_message";
                } else if (!_isResourcesEnough) {
                    _tooltip.LocalizeTextId = "upgrades.upgrade_resource_message";
                }
            }

            _isResourcesEnough &= builderReady;

            if (!_enabled || !_isResourcesEnough) {
                // At the limit, the lock stays hidden as Initialize left it. Otherwise the lock
                // shows only for elements that are not enabled, not for ones that are merely
                // unaffordable.
                if (!_isOutOfBuildingsLimit)
                {
                    _lockObject.SetActive(!_enabled);
                }
                _button.interactable = false;
                _button.image.sprite = _disableSprite;
                _previewImage.color = Color.gray;
                _tooltip.enabled = true;
            } else {
                _button.interactable = true;
                _button.image.sprite = _enabledSprite;
                _previewImage.color = Color.white;
                _tooltip.enabled = false;
            }
        }

        /// <summary>
        /// Everything Initialize needs for one element. The parent dialog computes the counts,
        /// limits and palace level, and this element only displays them. A negative
        /// NearPalaceLevelToBuildMore means no palace hint.
        /// </summary>
        public struct InitializeData {
            public CreateBuildingDialogBehaviour Parent;
            public TileBuildingId BuildingType;
            public int BuildingLevel;
            public TileTypeId TileType;
            public UpgradeCosts CreateCost;
            public RealmStatistics UserBalance;
            public bool Enabled;
            public int BuidlingsTotal;
            public int MaxBuildings;
            public bool CanBuildMoreThanMaxBuildings;
            public int NearPalaceLevelToBuildMore;
        }
    }
}
