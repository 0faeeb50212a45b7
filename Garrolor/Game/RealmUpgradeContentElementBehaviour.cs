/*
 * Shows one realm upgrade entry in a list owned by RealmUpgradesBehaviour, which supplies the
 * building, game data, current task and level limit. Unity calls Update every frame while the
 * entry is enabled, and Initialize also calls it once so the entry is filled straight away. When
 * the upgrade can be started, the entry shows its costs and time; otherwise it shows a cover with
 * the reason. Clicks are passed back to the parent along with this entry's upgrade id.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class RealmUpgradeContentElementBehaviour : MonoBehaviour
	{
		[SerializeField]
		RealmUpgradesBehaviour _parent;
		[SerializeField, Header("Upgrade info")]
		Button _mainButton;
		[SerializeField]
		Text _nameText;
		[SerializeField]
		GameObject _levelTextBG;
		[SerializeField]
		Text _levelText;
		[SerializeField]
		Image _preview;
		[SerializeField, Header("Upgrade data")]
		GameObject _resourceRoot;
		[SerializeField]
		ResourceValueBehaviour[] _resourceBehaviours;
		[SerializeField]
		GameObject _upgradeTimeGo;
		[SerializeField]
		Text _upgradeTimeText;
		[SerializeField, Header("Hider")]
		GameObject _hiderRoot;
		[SerializeField]
		Text _hiderInfoText;

		RealmUpgradeId _upgradeId;
		IGameResources _gameResources;

		[Tutorial]
		public Button ClickArea
		{
			get
			{
				return _mainButton;
			}
		}

		[Tutorial]
		public RealmUpgradeId UpgradeId
		{
			get
			{
				return _upgradeId;
			}
		}

		public void Initialize(RealmUpgradeId unitTypeId)
		{
			_upgradeId = unitTypeId;
			_gameResources = _parent.ParentState.GameResources;

			Update();
		}

		public void OnClicked()
		{
			_parent.OnUpgradeClicked(_upgradeId);
		}

		void OnDestroy()
		{

		}

		void Update()
		{
			var building = _parent.Building;

			if (building != null)
			{
				var gameInfo = _parent.GameInfo;
				int maxUpgradeLevel = gameInfo.Rules.GetRealmMaxLevel(_upgradeId, building);
				int currentLevel = gameInfo.Player.Realm.GetRealmUpgradeLevel(_upgradeId, building);
				// Example: level 2 of maximum 3 shows level 3; level 3 of 3 shows 3 and counts as
				// maximum below.
				int nextLevel = Mathf.Min(currentLevel + 1, maxUpgradeLevel);
				int minBuildingLevel = gameInfo.Rules.GetRealmUpgradeMinBuildingLevel(_upgradeId, building.Type, nextLevel);

				_nameText.text = MessageHelpers.GetLocalizedRealmUpgradeName(_upgradeId);
				_levelText.text = nextLevel.ToString();
				_preview.sprite = _gameResources.GetRealmUpgradePreviewImage(_upgradeId, nextLevel);

				var curentDelivery = _parent.CurrentTask;
				bool isMaxLevel = currentLevel >= nextLevel;
				bool isForcingNow = curentDelivery != null && curentDelivery.Type == _upgradeId && !curentDelivery.IsFinished;
				// Forbidden when the next level needs a higher building level than the parent's
				// MaxUpgradeLevel.
				bool isForbidden = minBuildingLevel > _parent.MaxUpgradeLevel;
				bool isOpened = !isMaxLevel && !isForbidden && !isForcingNow;

				_hiderRoot.SetActive(!isOpened);
				_upgradeTimeGo.SetActive(isOpened);
				_resourceRoot.SetActive(isOpened);
				// The level badge is shown only for upgrades with more than one level.
				_levelTextBG.SetActive(maxUpgradeLevel > 1);

				// Only an unfinished current task of this same upgrade disables the button;
				// entries covered for maximum level or a missing building level stay clickable.
				_mainButton.interactable = !isForcingNow;

				// The cover text follows a fixed priority: maximum level first, then the building
				// requirement, then a running upgrade.
				if (isOpened)
				{
					FillResourcesValues(gameInfo, nextLevel, building);
				}
				else if (isMaxLevel)
				{
					_hiderInfoText.text = "unit_upgrade.unit_max_level".Localized();
				}
				else if (isForbidden)
				{
					_hiderInfoText.text = MessageHelpers.GetLocalizedUpgradeBuildingNeed(building.Type, minBuildingLevel);
				}
				else if (isForcingNow)
				{
					_hiderInfoText.text = "unit_upgrade.updatde_in_progras".Localized();
				}
			}
		}

		void FillResourcesValues(GameInfo gameInfo, int nextLevel, ITileBuilding building)
		{
			var alliances = gameInfo.RealmStats.Resources;
			var costs = gameInfo.Rules.GetRealmUpgradeCosts(_upgradeId, nextLevel, building.Type);
			var price = costs.Price.BasePrice;

			for (int i = 0; i < _resourceBehaviours.Length; i++)
			{
				if (i >= price.Count)
				{
					_resourceBehaviours[i].Root.SetActive(false);
				}
				else
				{
					var resource = price[i];
					// Affordable when the stock in RealmStats covers the cost; slots beyond the
					// price list are hidden.
					bool enoughResource = alliances[resource.Type] >= resource.Value;

					_resourceBehaviours[i].SetValue(resource.Value, enoughResource);
					_resourceBehaviours[i].Icon.sprite = _gameResources.GetResourceIcon(resource.Type);
					_resourceBehaviours[i].Root.SetActive(true);
				}
			}

			_upgradeTimeText.text = MessageHelpers.GetLocalizedTimeSpan(System.TimeSpan.FromSeconds(costs.UpgradeTime));
		}
	}
}
