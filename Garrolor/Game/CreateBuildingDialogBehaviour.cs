/*
 * Builds the dialog that lists which buildings can be placed on a tile, together with the player's
 * resources. Initialize takes the rules, map and realm from GameInfo and works out each building's
 * count, palace-based limit, cost and build level. It passes these to one new content element per
 * building and indexes the elements by building type. Clicks from the elements come back through
 * the two On… methods and go on to the owning CreateBuildingDialogState. Update refreshes the
 * builder count and resource HUD every frame from the same RealmStatistics the elements read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;

namespace Garrolor.Game {
    public class CreateBuildingDialogBehaviour : GarrolorBehaviour<CreateBuildingDialogState> {

        [SerializeField, Header("Data")] private Transform _buildingsContentRoot;
        [SerializeField] private Transform _resourcesContentRoot;
        [SerializeField] private CreateBuildingContentElementBehaviour _createBuildingContentPrefab;
        [SerializeField] private ResourceValueBehaviour _resourcePrefab;
        [SerializeField] private ResourceValueBehaviour _hexacoinsHud;
        [SerializeField] private ResourceValueBehaviour _buildersHud;
        [SerializeField] private Button _backButton;
        [SerializeField] private Text _backButtonText;
        [SerializeField, Header("Animation")] private FallDownDialogAnimation _appearAnimation;
        [SerializeField] private UiHudeAnimation _hudAnimation;
        
        private RealmStatistics _userBalance;
        /// <summary>
        /// Keyed by building type so tutorial code can find an element's button. Its capacity is
        /// the number of TileBuildingId values.
        /// </summary>
        [Tutorial]
        private Dictionary<TileBuildingId, CreateBuildingContentElementBehaviour> _content =
            new Dictionary<TileBuildingId, CreateBuildingContentElementBehaviour>(Utility.GetEnumLength(typeof (TileBuildingId)));

        /// <summary>
        /// Lets tutorial code wait until the dialog has finished sliding in.
        /// </summary>
        [Tutorial]
        public bool IsAppearAnimationFinished {
            get { return _appearAnimation.IsDone; }
        }

        public void Initialize(GameInfo gameInfo, TileInfo tile, TileBuildingId[] availableBuildings) {
            Array resourceTypes = Enum.GetValues(typeof (ResourceTypeId));
            GameRules rules = gameInfo.Rules;
            RealmStatistics userBalance = gameInfo.RealmStats;
            IUserRealmInfo userRealmInfo = gameInfo.Player.Realm;

            _backButtonText.text = UnityExtensions.Localized("buttons.back").ToUpper();

            // One element is created per entry in availableBuildings. Dictionary.Add throws if the
            // same building type appears twice.
            foreach (TileBuildingId buildingType in availableBuildings) {
                ITileBuildingCollection buildings = gameInfo.Map.Buildings; 
                ITileBuilding mainBuilding = buildings.GetBuilding(TileBuildingId.Palace, gameInfo.Player.Id);
                int level = gameInfo.Player.Realm.GetMinBuildingConstructionLevel(buildingType);
                int buildingCount = buildings.GetBuildingsCount(buildingType, gameInfo.Player.Id);
                // Without a palace, its level is taken as 0, and the limit is looked up for that
                // level.
                int maxBuildingForCurrentBuildingPalaceLevel = gameInfo.Rules.GetMaxBuildingNumber(buildingType, mainBuilding?.Level ?? 0);
                int lvl = gameInfo.Player.Realm.GetMinBuildingConstructionLevel(buildingType);
                int resultPalaceLevel;
                // The return value is ignored, so NearPalaceLevelToBuildMore always gets whatever
                // the method wrote to the out argument.
                gameInfo.Rules.TryGetNearPalaceLevelToBuildMore(buildingType, mainBuilding?.Level ?? 0, out resultPalaceLevel);
                CreateBuildingContentElementBehaviour go = Instantiate(_createBuildingContentPrefab);
                CreateBuildingContentElementBehaviour.InitializeData properties = new CreateBuildingContentElementBehaviour.InitializeData {
                    BuildingType = buildingType,
                    BuildingLevel = level,
                    Parent = this,
                    TileType = tile.Type,
                    CreateCost = rules.GetBuildingCosts(userRealmInfo, buildingType, lvl),
                    UserBalance = userBalance,
                    Enabled = rules.CanCreateBuildingOnTile(buildingType, tile) && buildingCount < maxBuildingForCurrentBuildingPalaceLevel,
                    BuidlingsTotal = buildings.GetBuildingsCount(buildingType, gameInfo.Player.Id),
                    MaxBuildings =  maxBuildingForCurrentBuildingPalaceLevel,
                    CanBuildMoreThanMaxBuildings = maxBuildingForCurrentBuildingPalaceLevel < rules.GetMaxBuildingNumber(buildingType, GameConstants.MaxBuildingLevel),
                    NearPalaceLevelToBuildMore = resultPalaceLevel
                };
                go.Initialize(properties);
                // Passing false keeps the prefab's local layout values instead of its world
                // position.
                go.transform.SetParent(_buildingsContentRoot, false);
                go.gameObject.SetActive(true);
                _content.Add(buildingType, go);
            }

            // Set only after all elements are built, so Update does nothing until Initialize has
            // finished.
            _userBalance = userBalance;
            // Adds one resource row per ResourceTypeId except None. Each value is written once
            // here as text and is not refreshed by Update.
            foreach (ResourceTypeId resourceType in resourceTypes) {
                if (resourceType == ResourceTypeId.None) {
                    continue;
                }

                ResourceValueBehaviour resourceElement = Instantiate(_resourcePrefab);

                resourceElement.SetValue(userBalance.Resources[resourceType].ToString());
                resourceElement.Icon.sprite = ParentState.GameResources.GetResourceIcon(resourceType);
                resourceElement.transform.SetParent(_resourcesContentRoot, false);
                resourceElement.Root.SetActive(true);
                TooltipController tooltip = resourceElement.GetComponent<TooltipController>();
                // The resource prefab may lack a tooltip, in which case no tooltip text is set.
                if (tooltip != null) {
                    tooltip.LocalizeTextId = MessageHelpers.GetTooltipContentIdFromResourceType(resourceType);
                }
            }

            _appearAnimation.Play();
        }

        public void OnCreateBuildingClicked(TileBuildingId buildingType, int level) {
            ParentState.CreateBuilding(buildingType, level);
        }
        
        public void OnShowInfoDialogClicked(TileBuildingId buildingType, int level) {
            ParentState.ShowBuildingInfoDialog(buildingType, level);
        }

        /// <summary>
        /// Returns null for a building type that this dialog did not list.
        /// </summary>
        [Tutorial]
        public Button GetClickAreaForBuilding(TileBuildingId buildingType) {
            CreateBuildingContentElementBehaviour element;

            if (_content.TryGetValue(buildingType, out element)) {
                return element.ClickArea;
            }

            return null;
        }

        private void Update() {
            if (_userBalance != null) {
                bool builderReady = _userBalance.AvailableBuilders > 0;

                // The builder label reads available/total, for example "1/3". The second argument
                // marks it as fine only while a builder is free.
                _buildersHud.SetValue(string.Format("{0}/{1}", _userBalance.AvailableBuilders, _userBalance.TotalBuilders), builderReady);
                _hudAnimation.SetResource(_userBalance.Resources);
            }
        }
    }
}
