/*
 * Runs a popup dialog for one unit type at a level on a tile, which can also preview the
 * next-level upgrade with its stat gains, cost, time and blocking warnings. OnPush resolves
 * commands and resources. OnLevelLoaded finds the view, fills it and subscribes to the upgrade
 * click and to task syncs; OnPop removes both subscriptions. Update keeps the upgrade button off
 * while the tile or its building has a task. An upgrade click issues the upgrade command and
 * closes the dialog.
 */
using PrineFen.Foundation.Unity;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Garrolor.Game
{
    public class UnitInfoDialogNewState : InfoDialogState<UnitInfoDialogStateParams>
    {
        private IGameCommands _gameCommands;
        private IGameResources _gameResources;
        private UnitInfoDialogNewStateBehaviour _stateBehaviour;

        /// <summary>
        /// Used for rules and realm resources, while the sync subscription goes through
        /// GameInfo.Instance directly.
        /// </summary>
        private readonly GameInfo _gameInfo = GameInfo.Instance;

        #region State

        public UnitInfoDialogNewState()
        {
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<UnitInfoDialogNewStateBehaviour>();
            if (_stateBehaviour == null)
            {
                throw new Exception("Where is state's behaviour? (" + this.GetType()
                                    + ":" + typeof(UnitInfoDialogNewStateBehaviour) + ")");
            }

            UpdateView();

            _stateBehaviour.UpgradeClickEvent += UpgradeClickCallback;
            GameInfo.Instance.TaskManager.CollectionSynced += TaskManagerCollectionSyncedCallback;
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            _gameCommands = ResolveDependency<IGameCommands>();
            _gameResources = ResolveDependency<IGameResources>();
        }

        protected override void OnPop()
        {
            base.OnPop();

            _stateBehaviour.UpgradeClickEvent -= UpgradeClickCallback;
            GameInfo.Instance.TaskManager.CollectionSynced -= TaskManagerCollectionSyncedCallback;
        }

        #endregion

        #region Update

        private void Update()
        {
            if (_stateBehaviour != null && StateParams != null)
            {
                var tileInfo = StateParams.TileInfo;
                // Counts as busy when the tile has a task, or when it has a building that has one.
                var hasTask = tileInfo != null && (tileInfo.IsTaskAssigned || (tileInfo.HasBuilding && tileInfo.Building.IsTaskAssigned));

                // EnableUpgradeButton can only clear interactable, so passing true leaves whatever
                // UpdateResources decided.
                _stateBehaviour.EnableUpgradeButton(!hasTask);
            }
        }

        #endregion

        #region Private

        private void UpdateView()
        {
            MessageHelpers.UnitlocalizedDescription unitDescription = MessageHelpers.GetUnitLocalizedDescription(StateParams.UnitTypeId);
            int currentUnitLevel = StateParams.UnitLevel;
            // When previewing, the view shows the target level. For example, a level-2 unit shows
            // level 3 and the preview image for level 3.
            int displayUnitLevel = StateParams.ShowNextLevelInfo ? (currentUnitLevel + 1) : currentUnitLevel;

            _stateBehaviour.SetUnitName(unitDescription.Name);
            _stateBehaviour.SetUnitLevel(displayUnitLevel);
            _stateBehaviour.SetUnitDescription(unitDescription.Description);
            _stateBehaviour.SetUnitPreviewSprite(_gameResources.GetUnitPreview(StateParams.UnitTypeId, displayUnitLevel));

            UpdateCharacteristics();
            UpdateResources();

            // Uses the shorter info-only height when no upgrade panel is shown.
            _stateBehaviour.SetHeight(!StateParams.ShowNextLevelInfo);
        }

        private void UpdateCharacteristics()
        {
            _stateBehaviour.ClearCharacteristic();

            AddCharacteristic(BattleStatId.Health);
            AddCharacteristic(BattleStatId.Attack);
            AddCharacteristic(BattleStatId.Defense);
            AddCharacteristic(BattleStatId.Speed);
        }

        /// <summary>
        /// In preview mode this fills the warning, cost rows and upgrade panel; otherwise it hides
        /// the warning and the panel. Preview mode requires TileInfo to be non-null.
        /// </summary>
        private void UpdateResources()
        {
            if (StateParams.ShowNextLevelInfo)
            {
                var currentUnitLevel = StateParams.UnitLevel;
                var nextUnitLevel = currentUnitLevel + 1;

                var price = _gameInfo.Rules.GetUnitUpgradePrice(StateParams.UnitTypeId, nextUnitLevel);
                var upgradeTime = _gameInfo.Rules.GetUnitUpgradeCosts(StateParams.UnitTypeId, nextUnitLevel).UpgradeTime;
                var minBlacksmithLevel = _gameInfo.Rules.GetUnitMinBlacksmithLevel(StateParams.UnitTypeId, nextUnitLevel);
                
                // A missing building fails the check. For example, a required level of 4 against a
                // building at level 3 fails as well.
                bool hasEnoughBlacksmithLevel = StateParams.TileInfo.Building != null && minBlacksmithLevel <= StateParams.TileInfo.Building.Level;
                bool hasAllResources = true;

                // Null when there is no building or when its task is not a unit upgrade.
                UnitUpgrade upgradeUnitTask = StateParams.TileInfo.Building?.Task as UnitUpgrade;
                bool hastTask = upgradeUnitTask != null && !upgradeUnitTask.IsFinished;

                string warningText = string.Empty;
                // The blacksmith warning takes precedence over the in-progress warning.
                if (hasEnoughBlacksmithLevel == false)
                {
                    warningText = string.Format("unit_upgrade.upgrade_blacksmith".Localized(), nextUnitLevel);
                } 
                else if(hastTask)
                {
                    warningText = "unit_upgrade.updatde_in_progras".Localized();
                }

                _stateBehaviour.SetWarningMessage(warningText);

                _stateBehaviour.ClearResource();
                // Cost rows are listed only when there is no warning.
                if(string.IsNullOrEmpty(warningText))
                {
                    for (int i = 0; i < price.Count; ++i)
                    {
                        var resourceValue = price[i].Value;
                        var resourceType = price[i].Type;
                        var realmsResourceValue = _gameInfo.RealmStats.Resources[resourceType];

                        AddResource(resourceType, realmsResourceValue, resourceValue);

                        // One short resource makes the whole flag false. For example, a cost of
                        // 100 and 50 against 120 and 30 held gives a red second row and false.
                        hasAllResources &= realmsResourceValue >= resourceValue;
                    }
                }

                var upgradeText = "building_actions.upgrading".Localized();
                // The upgrade time is in seconds and is turned into a localized duration text.
                var costtext = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(upgradeTime));
                _stateBehaviour.SetUpgradeInfo(true, hasAllResources, upgradeText, costtext);
            }
            else
            {
                // Null counts as empty, which hides the warning panel.
                _stateBehaviour.SetWarningMessage(null);
                _stateBehaviour.SetUpgradeInfo(false, false, string.Empty, string.Empty);
            }
        }

        private void AddResource(ResourceTypeId resourceType, int resourceCount, int price)
        {
            InfoDialogResource resource = _stateBehaviour.AddResource();

            resource.PreviewIcon.sprite = _gameResources.GetResourceIcon(resourceType);
            resource.PriceText.text = price.ToString();
            resource.PriceText.color = resourceCount >= price ? Color.white : Color.red;
        }

        /// <summary>
        /// A stat whose value does not change at the next level is shown without a difference. For
        /// example, 10 rising to 12 shows "+ 2", while 10 staying 10 hides the label.
        /// </summary>
        private void AddCharacteristic(BattleStatId value)
        {
            int currentUnitLevel = StateParams.UnitLevel;
            var icon = _gameResources.GetUnitStatIcon(value);
            var statDescription = MessageHelpers.GetLocalizedUnitStat(value);
            var currentValue = _gameInfo.Rules.GetUnitStat(value, StateParams.UnitTypeId, currentUnitLevel);
            int? nextValue = StateParams.ShowNextLevelInfo
                ? _gameInfo.Rules.GetUnitStat(value, StateParams.UnitTypeId, currentUnitLevel + 1)
                : null as int?;

            if (nextValue != null && currentValue - nextValue.Value == 0)
                nextValue = null;

            AddCharacteristic(icon, statDescription, currentValue, nextValue);
        }

        private void AddCharacteristic(Sprite sprite, string description, int currentValue, int? nextValue = null)
        {
            var characteristic = _stateBehaviour.AddCharacteristic();

            characteristic.Icon.sprite = sprite;
            characteristic.DescriptionText.text = description;
            characteristic.ValueText.text = currentValue.ToString();

            if(nextValue != null)
                characteristic.NextLevelValueText.text = (nextValue.Value - currentValue).ToString("'+' ##");

            characteristic.NextLevelValueText.gameObject.SetActive(nextValue != null);
        }

        #endregion

        #region Events

        private void TaskManagerCollectionSyncedCallback(object sender, EventArgs e)
        {
            if (_stateBehaviour != null)
                UpdateView();
        }

        private void UpgradeClickCallback()
        {
            // Acts only when a building exists and is free, and then closes the dialog after
            // issuing the command.
            if (StateParams.TileInfo.Building != null && !StateParams.TileInfo.Building.IsTaskAssigned)
            {
                _gameCommands.Units.UpgradeUnit(StateParams.TileInfo, StateParams.UnitTypeId);

                _stateBehaviour.OnClose();
            }
        }

        #endregion
    }
}
