/*
 * Fills the realm upgrade dialog for one upgrade on one tile's building, showing the next level,
 * or the current one when no further level exists. Initialize works out the current, displayed and
 * maximum levels once and passes them to helpers that set stats, header, preview, costs and
 * buttons. The order matters: the resource step sets the upgrade button's interactable flag and
 * which resource slots are visible, and the button step then narrows both by building level,
 * pending tasks and builders. At maximum level the cost and button panels are hidden and the
 * dialog shrinks to its small height. Clicks are forwarded to the owning state.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class RealmInfoDialogBehaviour : GarrolorBehaviour<RealmInfoDialogState>
	{
		[Header("Content")]
		[SerializeField]
		UpgradeDialogHeaderBehaviour _header;
		[SerializeField]
		Text _descriptionText;
		[SerializeField]
		Image _previewImage;
		[SerializeField]
		ResourceValueBehaviour[] _resources;
		[SerializeField]
		ResourceValueBehaviour _upgradeTime;
		[SerializeField]
		Button _upgradeButton;
		[SerializeField]
		Text _upgradeButtonText;
		[SerializeField]
		CharacteristicView[] _characteristics;
		[SerializeField]
		GameObject _warningMessagePanel;
		[SerializeField]
		Text _warningText;
		[SerializeField]
		GameObject _buttonsPanel;
		[SerializeField]
		GameObject _resourcesPanel;
		[SerializeField]
		RectTransform _dialogBorders;
		[SerializeField]
		float _normalHeight;
		[SerializeField]
		float _smallHeight;

		[Tutorial]
		public Button ConfirmButton
		{
			get
			{
				return _upgradeButton;
			}
		}

		public void Initialize(RealmUpgradeId realmId, TileInfo tileInfo, GameInfo gameInfo)
		{
			GameRules rules = gameInfo.Rules;

			int currentUpgradeLevel = gameInfo.Player.Realm.GetRealmUpgradeLevel(realmId, tileInfo.Building);
			int maxUpgradeLevel = rules.GetRealmMaxLevel(realmId, tileInfo.Building);
			// Example: current 2 of maximum 3 gives displayed 3 and isMaxLevel false; current 3 of
			// maximum 3 gives displayed 3 and isMaxLevel true.
			int displayedUpgradeLevel = Mathf.Min(currentUpgradeLevel + 1, maxUpgradeLevel);
			bool isMaxLevel = displayedUpgradeLevel <= currentUpgradeLevel;

			IGameResources gameResources = ParentState.GameResources;
			// Minimum building level needed for the displayed level, checked against the building
			// in InitializeButtons.
			int targetBuildingLevel = rules.GetRealmUpgradeMinBuildingLevel(realmId, tileInfo.Building.Type, displayedUpgradeLevel);

			InitializeStaticText();
			InitializeCharacteristics(realmId, currentUpgradeLevel, displayedUpgradeLevel, gameResources, rules);
			InitializeNameAndDescription(realmId, currentUpgradeLevel, displayedUpgradeLevel, maxUpgradeLevel);
			InitializePreviewImage(realmId, displayedUpgradeLevel, gameResources);
			InitializeResources(
				realmId, displayedUpgradeLevel, 
				isMaxLevel, gameInfo.RealmStats, 
				rules, gameResources, tileInfo.Building.Type);
			InitializeButtons(
				realmId, targetBuildingLevel, 
				tileInfo, gameInfo,
				isMaxLevel);
		}

		public void OnUpgradeButtonClicked()
		{
			// Forwards the click to RealmInfoDialogState, which either issues the upgrade or shows
			// a message.
			ParentState.OnUpgradeClicked();
		}

		void InitializeStaticText()
		{
			_upgradeButtonText.text = "building_actions.upgrading".Localized();
		}

		void InitializeCharacteristics(RealmUpgradeId realmId, int currentLevel, int targetLevel, IGameResources resources, GameRules gameRules)
		{
			BattleStatId[] unitStats = gameRules.GetRealmUpgradeBattleStats(realmId);

			for (int i = 0; i < _characteristics.Length; i++)
			{
				CharacteristicView charView = _characteristics[i];

				// Views beyond the upgrade's stat count are hidden; a stat that is zero at both
				// levels leaves its view unchanged.
				if (i < unitStats.Length)
				{
					BattleStatId battleStat = unitStats[i];
					int currentStatValue = gameRules.GetRealmUpgradeBattleState(battleStat, realmId, currentLevel);
					int targetStatValue = gameRules.GetRealmUpgradeBattleState(battleStat, realmId, targetLevel);

					if (currentStatValue != 0 || targetStatValue != 0)
					{
						charView.gameObject.SetActive(true);
						// Passes the current value and the gain up to the displayed level; at
						// maximum level both levels match, so the gain is 0.
						charView.Initialize(
							MessageHelpers.GetLocalizedUnitStat(battleStat),
							resources.GetUnitStatIcon(battleStat),
							currentStatValue,
							targetStatValue - currentStatValue);
					}
				}
				else
				{
					charView.gameObject.SetActive(false);
				}
			}
		}

		void InitializeNameAndDescription(RealmUpgradeId realmType, int currentLevel, int targetLevel, int maxLevel)
		{
			// Equivalent to isMaxLevel in Initialize, since the displayed level never exceeds the
			// maximum.
			bool isMaxUpgradeLevel = currentLevel >= maxLevel;
			bool isSingleTargetCount = maxLevel == 1;

			if (isMaxUpgradeLevel)
			{
				string realmName = MessageHelpers.GetLocalizedRealmUpgradeName(realmType);
				_descriptionText.text = "upgrades.max_level".Localized();

				// Upgrades with a single level show only the name, without a level number.
				if (isSingleTargetCount)
				{
					_header.Initialize(realmName);
				}
				else
				{
					_header.Initialize(realmName, targetLevel);
				}
			}
			else if (isSingleTargetCount)
			{
				// A single-level upgrade that has not been bought yet is headed as a buy question:
				// the localized buy word, then the name, then a question mark.
				string headerText = string.Format("{0} {1}?", "buttons.buy".Localized(), MessageHelpers.GetLocalizedRealmUpgradeName(realmType));
				_descriptionText.text = MessageHelpers.GetLocalizedRealmUpgradeDescription(realmType);
				_header.Initialize(headerText);
			}
			else
			{
				_descriptionText.text = MessageHelpers.GetLocalizedRealmUpgradeDescription(realmType);
				_header.Initialize(targetLevel);
			}
		}

		void InitializePreviewImage(RealmUpgradeId realmId, int nextLevel, IGameResources gameResources)
		{
			_previewImage.sprite = gameResources.GetRealmUpgradePreviewImage(realmId, nextLevel);
		}

		void InitializeResources(RealmUpgradeId realmId, int targetLevel, bool isMaxLevel, 
			RealmStatistics realmStat, GameRules gameRules, IGameResources resources, 
			TileBuildingId buildingId
		)
		{
			if (!isMaxLevel)
			{
				var costs = gameRules.GetRealmUpgradeCosts(realmId, targetLevel, buildingId);
				var price = costs.Price.BasePrice;
				bool enoughResourcesForUpgrade = true;

				_upgradeTime.SetValue(MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(costs.UpgradeTime)), true);

				for (int i = 0; i < _resources.Length; i++)
				{
					ResourceValueBehaviour view = _resources[i];

					if (i < price.Count)
					{
						ResourceValue resource = price[i];
						// A cost is affordable when it does not exceed the realm's stock of that
						// resource; one shortfall disables the button.
						bool enoughResource = resource.Value <= realmStat.Resources[resource.Type];

						enoughResourcesForUpgrade &= enoughResource;

						view.Icon.sprite = resources.GetResourceIcon(resource.Type);
						view.SetValue(resource.Value, enoughResource);
						view.Root.SetActive(true);
					}
					else
					{
						view.Root.SetActive(false);
					}
				}

				_upgradeButton.interactable = enoughResourcesForUpgrade;
			}
		}

		void InitializeButtons(RealmUpgradeId upgradeId, int targetBuildingLevel, TileInfo tileInfo, GameInfo gameInfo, bool isMaxLevel)
		{
			if (!isMaxLevel)
			{
				byte currentLevel = tileInfo.Building.Level;
				bool enoughBuildingLevel = targetBuildingLevel <= currentLevel;
				// Free builders are required only for the Town upgrade; every other upgrade counts
				// as having a builder.
				bool builderAvailable = gameInfo.RealmStats.AvailableBuilders > 0 || upgradeId != RealmUpgradeId.Town;
				bool hasConstructionTask = tileInfo.IsTaskAssigned || tileInfo.Building.IsTaskAssigned;
				var isBuildable = enoughBuildingLevel && !hasConstructionTask && builderAvailable;
				// Combined with the affordability set by InitializeResources, so both checks must
				// pass.
				_upgradeButton.interactable = _upgradeButton.interactable && isBuildable;
				_warningMessagePanel.SetActive(!isBuildable);

				// Only one warning is shown: a missing building level comes first, then a running
				// task, then the builder limit.
				if (!enoughBuildingLevel)
				{
					_warningText.text = MessageHelpers.GetLocalizedUpgradeBuildingNeed(tileInfo.Building.Type, targetBuildingLevel);
				}
				else if (hasConstructionTask)
				{
					_warningText.text = "unit_upgrade.updatde_in_progras".Localized();
				}
				else if (!builderAvailable)
				{
					_warningText.text = "upgrades.upgrade_builders_limit_message".Localized();
				}

				for (int i = 0; i < _resources.Length; i++)
				{
					var resourceRoot = _resources[i].Root;

					// A cost slot stays visible only when the upgrade is buildable and
					// InitializeResources already showed that slot.
					resourceRoot.SetActive(isBuildable && resourceRoot.activeSelf);
				}

				_dialogBorders.sizeDelta = new Vector2(_dialogBorders.sizeDelta.x, _normalHeight);
			}
			else
			{
				_dialogBorders.sizeDelta = new Vector2(_dialogBorders.sizeDelta.x, _smallHeight);
			}

			_buttonsPanel.SetActive(!isMaxLevel);
			_resourcesPanel.SetActive(!isMaxLevel);
		}
	}
}
