/*
 * Shows a popup about one building type on a tile. In any view mode other than Info it also prices
 * a build or upgrade and offers a confirm button. OnPush requires exactly one PushParams with a
 * real building type and a tile, and OnInitDependencies resolves the commands and game info.
 * OnLevelLoaded then takes the view and subscribes to confirm clicks, building removal, realm
 * stats sync and tile construction task removal before drawing everything through UpdateView. A
 * sync redraws only the price and buttons. A cancelled construction on the tile rebuilds
 * PushParams from the task and redraws the whole view. Confirming upgrades an existing building or
 * creates a new one, then closes the popup.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class BuildingInfoDialog : GarrolorState
    {
        private IGameCommands _gameCommands;
        private GameInfo _gameInfo;

        /// <summary>
        /// Replaced wholesale when a construction on the tile is cancelled; every Setup method
        /// reads it fresh.
        /// </summary>
        protected PushParams _pushParams;
        protected BuildingInfoDialogBehaviour _stateBehaviour;

        /// <summary>
        /// The upgrade layout is taller than the info layout to fit price, time and buttons.
        /// </summary>
        private readonly Vector2 _infoSize = new Vector2(1450, 888);
        private readonly Vector2 _upgradeSize = new Vector2(1450, 1075);

        public bool IsInfoOnly
        { get { return _pushParams.ViewMode == UpgradeDialogViewModeId.Info; } }

        public sealed override StatePresentationModeId PresentationMode
        { get { return StatePresentationModeId.Popup; } }

        protected sealed override string GetLevelName()
        {
            return "BuildingInfoDialog";
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Only a single PushParams argument is accepted; any other argument list leaves
            // _pushParams null and throws below.
            if (args.Length == 1 && args[0] is PushParams)
            {
                _pushParams = args[0] as PushParams;
            }
            if (_pushParams == null)
            {
                throw new ArgumentException("BuildingInfoDialog.PushParams is expected as state argument");
            }
            if (_pushParams.BuildingType == TileBuildingId.None)
            {
                throw new ArgumentException("TileBuildingId.None is not valid for info");
            }
            if (_pushParams.Tile == null)
            {
                throw new NullReferenceException("BuildingInfoDialog.PushParams.Tile cannot be null");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            // Removes the same four handlers added in OnLevelLoaded before the references are
            // cleared.
            _stateBehaviour.ConfirmButtonClicked -= OnConfirmButtonClicked;
            _gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;
            _gameInfo.RealmStats.Synced -= OnRealmStatsSynced;
            _gameInfo.TaskManager.TileBuildingTasks.ObjectRemoved -= OnTileBuildingTaskRemoved;
            _pushParams = null;
            _stateBehaviour = null;
            _gameInfo = null;
            _gameCommands = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            _stateBehaviour = ContentManager.GetComponent<BuildingInfoDialogBehaviour>();
            _stateBehaviour.ConfirmButtonClicked += OnConfirmButtonClicked;
            _gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
            _gameInfo.RealmStats.Synced += OnRealmStatsSynced;
            _gameInfo.TaskManager.TileBuildingTasks.ObjectRemoved += OnTileBuildingTaskRemoved;
            UpdateView();
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameCommands = ResolveDependency<IGameCommands>();
            _gameInfo = GameInfo.Instance;
        }

        /// <summary>
        /// An existing building is upgraded one step; an empty tile gets a new building of the
        /// requested type and level. The popup exits either way.
        /// </summary>
        protected virtual void OnConfirmButtonClicked(object sender, EventArgs e)
        {
            if (_pushParams.Tile.HasBuilding)
            {
                _gameCommands.Tiles.UpgradeBuilding(_pushParams.Tile);
            }
            else
            {
                _gameCommands.Tiles.CreateBuilding(_pushParams.Tile, _pushParams.BuildingType, _pushParams.Level);
            }
            Exit();
        }

        /// <summary>
        /// SetupUnlockedObjects runs after SetDescription because it may hide the description
        /// again.
        /// </summary>
        private void UpdateView()
        {
            SetupCaption();
            SetDescription();
            SetPreviewImage();
            SetupResourcesAndButtons();
            SetupCharacteristics();
            SetupSize();
            SetupUnlockedObjects();
        }

        private void SetupCaption()
        {
            bool hasBuilding = _pushParams.Tile.HasBuilding;
            int level = _pushParams.Level;
            // Info mode and empty tiles show the building name with the clamped level. Upgrading
            // an existing building shows only the clamped level plus one, so Level 3 captions as
            // 4.
            int clampedLevel = Mathf.Clamp(level, 1, GameConstants.MaxBuildingLevel);

            if (_pushParams.ViewMode == UpgradeDialogViewModeId.Info || !hasBuilding)
            {
                _stateBehaviour.SetCaption(MessageHelpers.GetLocalizedBuildingName(_pushParams.BuildingType, 0), clampedLevel);
            }
            else
            {
                _stateBehaviour.SetCaption(clampedLevel + 1);
            }
        }

        private void SetDescription()
        {
            string description = MessageHelpers.GetLocalizedBuildingDescription(_pushParams.BuildingType);
            _stateBehaviour.SetDescription(description);
        }

        private void SetPreviewImage()
        {
            // Info shows the current level and other modes show the next, clamped to
            // 1..MaxBuildingLevel; Level 0 outside Info previews level 1.
            int level = _pushParams.ViewMode == UpgradeDialogViewModeId.Info ? _pushParams.Level : _pushParams.Level + 1;
            level = Mathf.Clamp(level, 1, GameConstants.MaxBuildingLevel);
            Sprite image = GameResources.GetBuildingPreviewImage(_pushParams.BuildingType, level);
            _stateBehaviour.SetPreviewImage(image);
        }

        private void SetupResourcesAndButtons()
        {
            // Info mode only hides the confirm button and leaves price, time and warning
            // untouched.
            if (_pushParams.ViewMode == UpgradeDialogViewModeId.Info)
            {
                _stateBehaviour.SetConfirmButtonActive(false);
                return;
            }
            bool hasBuilding = _pushParams.Tile.HasBuilding;
            int level = _pushParams.Level;
            // An existing building is priced at the next level and a new one at the requested
            // level. The costs use this unclamped value, while the clamped one is used only in the
            // limit message.
            int resultLevel = hasBuilding ? level + 1 : level;
            int clampedResLevel = Mathf.Clamp(resultLevel, 1, GameConstants.MaxBuildingLevel);
            UpgradeCosts upgradeCosts = _gameInfo.Rules.GetBuildingCosts(_gameInfo.Player.Realm, _pushParams.BuildingType, resultLevel, hasBuilding);
            ResourceArray pricePerLevel = upgradeCosts.Price.BasePrice;
            bool isEnoughResources = _gameInfo.RealmStats.Resources.IsGreater(pricePerLevel);
            bool isEnoughBuilder = _gameInfo.RealmStats.AvailableBuilders > 0;
            string confirmButtonDescription = hasBuilding ? "buttons.upgrade" : "buttons.build";
            byte capitalLevel = _gameInfo.Map.CapitalTile.Building.Level;
            // Palace and Wall are exempt from the capital limit, and new buildings are never
            // limited by it. For example, with capital level 3 a level 3 building fails 3 < 3 and
            // gets the limit message naming level 4.
            bool isLevelLimitNoReached = _pushParams.BuildingType == TileBuildingId.Palace || _pushParams.BuildingType == TileBuildingId.Wall;
            bool isEnoughCapitalLevel = level < capitalLevel || isLevelLimitNoReached || !hasBuilding;
            // A missing builder or a capital limit shows a warning instead of the price list. The
            // capital message takes precedence when both apply.
            bool showWarningMessage = !isEnoughBuilder || !isEnoughCapitalLevel;
            // Confirm is enabled only with enough resources and no warning, but the button is
            // still shown and labeled.
            bool upgradeEnabled = isEnoughResources && !showWarningMessage;

            if (showWarningMessage)
            {
                if (!isEnoughCapitalLevel)
                {
                    _stateBehaviour.SetWarningMessage(string.Format("upgrades.upgrade_limit_message".Localized(), clampedResLevel));
                }
                else
                {
                    _stateBehaviour.SetWarningMessage("upgrades.upgrade_builders_limit_message".Localized());
                }
            }
            else
            {
                _stateBehaviour.HideWarningMessage();
                _stateBehaviour.ClearResources();
                // Lists every base-price entry and marks each one whose realm stock is below the
                // required value.
                for (int i = 0; i < pricePerLevel.Count; i++)
                {
                    ResourceValue res = pricePerLevel[i];
                    Sprite icon = GameResources.GetResourceIcon(res.Type);
                    bool isEnough = _gameInfo.RealmStats.Resources[res.Type] >= res.Value;
                    _stateBehaviour.AddPriceResource(icon, res.Value, isEnough);
                }
            }

            _stateBehaviour.SetUpgradeTime(MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(upgradeCosts.UpgradeTime)));
            _stateBehaviour.EnableConfirmButton(upgradeEnabled);
            _stateBehaviour.SetConfirmButtonText(confirmButtonDescription.Localized().ToUpper());
            _stateBehaviour.SetConfirmButtonActive(true);
        }

        /// <summary>
        /// Current stats exist only for an existing building; next stats use the clamped result
        /// level. Income rows are then filtered before being added to the view.
        /// </summary>
        private void SetupCharacteristics()
        {
            _stateBehaviour.ClearCharacteristics();
            bool hasBuilding = _pushParams.Tile.HasBuilding;
            bool isInfoOnly = IsInfoOnly;
            TileBuildingId buildingType = _pushParams.BuildingType;
            int level = _pushParams.Level;
            int resultLevel = hasBuilding ? level + 1 : level;
            int clampedResLevel = Mathf.Clamp(resultLevel, 1, GameConstants.MaxBuildingLevel);
            IUserRealmInfo realm = _gameInfo.Player.Realm;
            GameRules.BuildingStat[] buildingStats = hasBuilding ? _gameInfo.Rules.GetBuildingStats(realm, buildingType, level) : new GameRules.BuildingStat[0];
            GameRules.BuildingStat[] nextBuildingStats = _gameInfo.Rules.GetBuildingStats(realm, buildingType, clampedResLevel);
            List<CharacteristicViewData> viewData = CalculateCharacteristicsViewData(buildingStats, nextBuildingStats, isInfoOnly);
            var deposits = _gameInfo.Rules.GetTileDeposits(_pushParams.Tile.Type);
            // Schema index 0 is used when the tile has no building yet.
            byte incomeSchemaIndex = _pushParams.Tile.Building == null ? (byte)0 : _pushParams.Tile.Building.IncomeSchemaIndex;
            ResourceArray results = _gameInfo.Rules.GetIncomeSchemaForBuilding(buildingType, level, incomeSchemaIndex);

            foreach (CharacteristicViewData data in viewData)
            {
                bool isRequired = true;

                // Info mode on an existing building keeps income rows that are nonzero in the
                // building's current income schema. Otherwise it keeps Hexanites plus any resource
                // found among the tile's deposits, and when deposits are null only Hexanites
                // remain.
                if (data.StatId == TileBuildingStatId.Income)
                {
                    if (isInfoOnly && hasBuilding)
                    {
                        isRequired = results[data.ResourceType] != 0;
                    }
                    else
                    {
                        bool hasDeposit = data.ResourceType == ResourceTypeId.Hexanites;

                        for (int i = 0; deposits != null && i < deposits.Length; i++)
                        {
                            if (data.ResourceType == deposits[i])
                            {
                                hasDeposit = true;
                                break;
                            }
                        }
                        isRequired = hasDeposit;
                    }
                }

                if (isRequired)
                {
                    string statName = MessageHelpers.GetBuildingStatNameLocalized(data.StatId, data.ResourceType);
                    Sprite statIcon = _stateBehaviour.GetStatIcon(data.StatId, data.ResourceType);
                    _stateBehaviour.AddCharachteristic(statName, statIcon, data.Value, data.NextLevelValue);
                }
            }
        }

        /// <summary>
        /// Merges the two stat arrays into one row per stat/resource pair. Current stats fill
        /// Value. A matching next stat sets NextLevelValue to the increase, so Defense 10 then 15
        /// gives Value 10 and NextLevelValue 5. In info-only mode a matching next stat leaves the
        /// row unchanged. Unmatched next stats become new rows with Value 0 and NextLevelValue set
        /// to the full value.
        /// </summary>
        private static List<CharacteristicViewData> CalculateCharacteristicsViewData(GameRules.BuildingStat[] buildingStats, GameRules.BuildingStat[] nextBuildingStats, bool isInfoOnly)
        {
            List<CharacteristicViewData> characteristicsViewData = new List<CharacteristicViewData>(10);

            for (int i = 0; i < buildingStats.Length; i++)
            {
                GameRules.BuildingStat buildingStat = buildingStats[i];
                CharacteristicViewData charData = new CharacteristicViewData
                {
                    StatId = buildingStat.ResourceStat.Stat,
                    ResourceType = buildingStat.ResourceStat.Resource,
                    Value = buildingStat.Value
                };
                characteristicsViewData.Add(charData);
            }

            for (int i = 0; i < nextBuildingStats.Length; i++)
            {
                GameRules.BuildingStat buildingStat = nextBuildingStats[i];
                bool buildingStatFound = false;

                // Only the first row with the same stat and resource is updated.
                for (int j = 0; j < characteristicsViewData.Count; j++)
                {
                    CharacteristicViewData vd = characteristicsViewData[j];
                    if (vd.StatId == buildingStat.ResourceStat.Stat)
                    {
                        CharacteristicViewData data = characteristicsViewData[j];
                        if (data.ResourceType == buildingStat.ResourceStat.Resource)
                        {
                            if (!isInfoOnly)
                            {
                                // CharacteristicViewData is a struct, so the list element is
                                // copied, changed and written back; changing the copy alone would
                                // be lost.
                                CharacteristicViewData charData = characteristicsViewData[j];
                                charData.NextLevelValue = buildingStat.Value - charData.Value;
                                characteristicsViewData[j] = charData;
                            }
                            buildingStatFound = true;
                            break;
                        }
                    }
                }

                if (!buildingStatFound)
                {
                    CharacteristicViewData charData = new CharacteristicViewData
                    {
                        StatId = buildingStat.ResourceStat.Stat,
                        ResourceType = buildingStat.ResourceStat.Resource,
                        NextLevelValue = buildingStat.Value
                    };
                    characteristicsViewData.Add(charData);
                }
            }
            
            // Income rows come first. Rows with the same stat are ordered by resource type, and
            // all other rows by stat id.
            characteristicsViewData.Sort((a, b) =>
            {
                if (a.StatId == b.StatId)
                {
                    return (int)a.ResourceType - (int)b.ResourceType;
                }
                if (a.StatId == TileBuildingStatId.Income)
                {
                    return -1;
                }
                if (b.StatId == TileBuildingStatId.Income)
                {
                    return 1;
                }
                return a.StatId.CompareTo(b.StatId);
            });

            return characteristicsViewData;
        }

        private void SetupSize()
        {
            if (_pushParams.ViewMode == UpgradeDialogViewModeId.Info)
            {
                _stateBehaviour.SetSize(_infoSize);
            }
            else
            {
                _stateBehaviour.SetSize(_upgradeSize);
            }
        }

        /// <summary>
        /// Only outside Info mode, and only when something is unlocked, the description is replaced
        /// by the unlocked-objects list.
        /// </summary>
        private void SetupUnlockedObjects()
        {
            if (_pushParams.ViewMode == UpgradeDialogViewModeId.Info)
            {
                return;
            }
            List<UnlockedObjectViewData> unlockedObjectsData = GetUnlockedObjects();

            if (unlockedObjectsData.Count > 0)
            {
                _stateBehaviour.HideDescription();
                _stateBehaviour.ShowUnlockedObjects();
                foreach (UnlockedObjectViewData data in unlockedObjectsData)
                {
                    _stateBehaviour.AddUnlockedObject(data.Image, data.Count);
                }
                _stateBehaviour.NormalizeUnlockedObjectsRect();
            }
        }

        private struct CharacteristicViewData
        {
            public TileBuildingStatId StatId;
            public ResourceTypeId ResourceType;
            public int Value;
            public int NextLevelValue;
        }

        private struct UnlockedObjectViewData
        {
            public Sprite Image;
            public int Count;
        }

        /// <summary>
        /// Only a Palace upgrade unlocks anything. For every other type except None, Ruins and
        /// LabStore, the allowed count at the current level is compared with the count at the next
        /// clamped level. For example, a maximum of 2 rising to 3 adds one entry with Count 1 and
        /// the type's level 1 preview.
        /// </summary>
        private List<UnlockedObjectViewData> GetUnlockedObjects()
        {
            List<UnlockedObjectViewData> unlockedObjects = new List<UnlockedObjectViewData>();
            int level = _pushParams.Level;
            int resultLevel = Mathf.Clamp(level + 1, 1, GameConstants.MaxBuildingLevel);

            if (_pushParams.BuildingType == TileBuildingId.Palace)
            {
                TileBuildingId[] buildings = EnumHelper.GetValues<TileBuildingId>();
                foreach (TileBuildingId buildingType in buildings)
                {
                    if (buildingType != TileBuildingId.Palace && buildingType != TileBuildingId.None && 
                        buildingType != TileBuildingId.Ruins && buildingType != TileBuildingId.LabStore)
                    {
                        int maxCount = _gameInfo.Rules.GetMaxBuildingNumber(buildingType, level);
                        int maxResultCount = _gameInfo.Rules.GetMaxBuildingNumber(buildingType, resultLevel);
                        if (maxResultCount > maxCount)
                        {
                            Sprite image = GameResources.GetBuildingPreviewImage(buildingType, 1);
                            unlockedObjects.Add(new UnlockedObjectViewData { Image = image, Count = maxResultCount - maxCount });
                        }
                    }
                }
            }

            return unlockedObjects;
        }

        private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            // Closes the popup when the building on this tile is removed.
            TileInfo tile = _pushParams.Tile;
            if (tile != null && tile.Position == e.Object.Position)
            {
                Exit();
            }
        }

        private void OnRealmStatsSynced(object sender, EventArgs e)
        {
            // Stock or builder changes can alter affordability and warnings, so only the price and
            // buttons are redrawn.
            SetupResourcesAndButtons();
        }

        private void OnTileBuildingTaskRemoved(object sender, RemoteObjectEventArgs<TileBuildingConstruction> e)
        {
            TileBuildingConstruction task = e.Object;
            // Only a cancelled construction on this tile matters. The params keep the tile and
            // view mode but take the task's building type and level, and the whole view is then
            // redrawn.
            if (task.Status == TaskStatusId.Cancelled && task.Position == _pushParams.Tile.Position)
            {
                _pushParams = new PushParams(_pushParams.Tile, task.BuildingType, task.Level, _pushParams.ViewMode);
                UpdateView();
            }
        }

        /// <summary>
        /// Immutable argument bundle for pushing this state; AnalyticsScreenName defaults to an
        /// empty string and is not read in this class.
        /// </summary>
        public class PushParams
        {
            public readonly TileInfo Tile;
            public readonly TileBuildingId BuildingType;
            public readonly int Level;
            public readonly UpgradeDialogViewModeId ViewMode;
            public readonly string AnalyticsScreenName;

            public PushParams(TileInfo tile, TileBuildingId buildingType, int buildingLevel, UpgradeDialogViewModeId viewMode, string analyticsScreenName = "")
            {
                Tile = tile;
                BuildingType = buildingType;
                Level = buildingLevel;
                ViewMode = viewMode;
                AnalyticsScreenName = analyticsScreenName;
            }
        }
    }
}
