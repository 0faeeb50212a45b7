/*
 * Runs a popup dialog describing a hero type, with its name, description, preview image and four
 * battle stats taken from the pushed HeroInfoDialogStateParams. OnPush resolves the game resources
 * that UpdateView needs. OnLevelLoaded then finds the view behaviour, fills it and subscribes to
 * task-collection syncs so that the view is redrawn on each sync. OnPop removes that subscription.
 */
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public class HeroInfoDialogState : InfoDialogState<HeroInfoDialogStateParams>
    {
        private IGameResources _gameResources;
        private HeroInfoDialogStateBehaviour _stateBehaviour;

        /// <summary>
        /// Read once when the state is built, so the null checks below decide whether the sync
        /// subscription is made and removed.
        /// </summary>
        private readonly GameInfo _gameInfo = GameInfo.Instance;

        #region State

        public HeroInfoDialogState()
        {
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<HeroInfoDialogStateBehaviour>();
            // A missing behaviour is fatal, because every view update writes through it.
            if (_stateBehaviour == null)
            {
                throw new Exception("Where is state's behaviour? (" + this.GetType()
                                    + ":" + typeof(HeroInfoDialogStateBehaviour) + ")");
            }

            UpdateView();

            // Subscribes only after the first fill, so a sync callback always finds a populated
            // view.
            if (_gameInfo != null)
                _gameInfo.TaskManager.CollectionSynced += TaskManagerCollectionSyncedCallback;
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            _gameResources = ResolveDependency<IGameResources>();
        }

        protected override void OnPop()
        {
            base.OnPop();

            if(_gameInfo != null)
                _gameInfo.TaskManager.CollectionSynced -= TaskManagerCollectionSyncedCallback;
        }

        #endregion

        #region Private

        private void UpdateView()
        {
            MessageHelpers.UnitlocalizedDescription heroDescription = MessageHelpers.GetHeroLocalizedDescription(StateParams.HeroTypeId);

            // Level 0 makes SetUnitLevel hide the level badge, so heroes show no level.
            _stateBehaviour.SetUnitLevel(0);
            _stateBehaviour.SetUnitName(heroDescription.Name);
            _stateBehaviour.SetUnitDescription(heroDescription.Description);
            _stateBehaviour.SetUnitPreviewSprite(_gameResources.GetHeroPreviewImage((StateParams.HeroTypeId)));

            UpdateCharacteristics();
        }

        private void UpdateCharacteristics()
        {
            // Clearing first keeps the repeated redraws on every sync from stacking duplicate
            // rows.
            _stateBehaviour.ClearCharacteristic();

            AddCharacteristic(BattleStatId.Health, StateParams.Stats.Health);
            AddCharacteristic(BattleStatId.Attack, StateParams.Stats.AttackStrength);
            AddCharacteristic(BattleStatId.Defense, StateParams.Stats.DefenseStrength);
            AddCharacteristic(BattleStatId.Speed, StateParams.Stats.Speed);
        }

        /// <summary>
        /// Adds a cost row whose price turns red when the amount held is below the price. For
        /// example, 40 held against a price of 50 gives red, and 50 against 50 gives white.
        /// </summary>
        private void AddResource(ResourceTypeId resourceType, int resourceCount, int price)
        {
            InfoDialogResource resource = _stateBehaviour.AddResource();

            resource.PreviewIcon.sprite = _gameResources.GetResourceIcon(resourceType);
            resource.PriceText.text = price.ToString();
            resource.PriceText.color = resourceCount >= price ? Color.white : Color.red;
        }

        private void AddCharacteristic(BattleStatId statId, int value)
        {
            var icon = _gameResources.GetUnitStatIcon(statId);
            var statDescription = MessageHelpers.GetLocalizedUnitStat(statId);

            // Uses the overload without a next value, so hero rows never show a level-up
            // difference.
            AddCharacteristic(icon, statDescription, value);
        }

        private void AddCharacteristic(Sprite sprite, string description, int currentValue, int? nextValue = null)
        {
            var characteristic = _stateBehaviour.AddCharacteristic();

            characteristic.Icon.sprite = sprite;
            characteristic.DescriptionText.text = description;
            characteristic.ValueText.text = currentValue.ToString();

            if (nextValue != null)
                characteristic.NextLevelValueText.text = (nextValue.Value - currentValue).ToString("'+' ##");

            characteristic.NextLevelValueText.gameObject.SetActive(nextValue != null);
        }

        #endregion

        #region Events

        private void TaskManagerCollectionSyncedCallback(object sender, EventArgs e)
        {
            // Skips the redraw if the behaviour was never found.
            if(_stateBehaviour != null)
                UpdateView();
        }

        #endregion
    }
}
