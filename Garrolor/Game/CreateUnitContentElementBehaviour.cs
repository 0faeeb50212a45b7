/*
 * One entry in the unit creation list. It shows a unit type's name, preview, spawn price, limit
 * cost and build time, and greys out its button when the balance, the unit limit or a missing
 * required building forbids creation. Initialize stores the rules, the realm and a RealmStatsCopy
 * balance, then Unity's Update repeats three steps every frame. UpdateEnabled checks required
 * buildings only when flagged, UpdateUnitLevel reloads the price and preview when the level
 * changes, and UpdatePriceVisualization recomputes the enabled state. Clicks are passed to the
 * parent CreateUnitBehaviour.
 */
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class CreateUnitContentElementBehaviour : MonoBehaviour
	{
		#region Serailized
		[SerializeField]
		private CreateUnitBehaviour _parent;
		[SerializeField]
		private Sprite _disableSprite;
		[SerializeField]
		private Sprite _enabledSprite;
		[SerializeField]
		private GameObject _resourceRoot;
		[SerializeField]
		private ResourceValueBehaviour[] _resourceBehaviours;
		[SerializeField]
		private ResourceValueBehaviour _requaredLimit;
		[SerializeField]
		private GameObject _lockObject;
		[SerializeField]
		private Text _lockText;
		[SerializeField]
		private Button _button;
		[SerializeField]
		private ResourceValueBehaviour _createTime;
		[SerializeField]
		private Text _name;
		[SerializeField]
		private Image _previewImage;
		[SerializeField]
		private TooltipController _tooltip;
		#endregion Serailized

		#region Fields
		private ITileBuildingCollection _buildings;
		private GameRules _gameRules;
		private IUserRealmInfo _realmInfo;
		private TileInfo _tile;
		/// <summary>
		/// Held by reference because RealmStatsCopy is a class, so any change made to this same
		/// object elsewhere is seen by the next price check.
		/// </summary>
		private CreateUnitState.RealmStatsCopy _userBalance;
		private UnitTypeId _unitType;
		private int _unitLevel;
		private int _playerId;
		#endregion Fields

		private ResourceArray _price;
		private int _limitPrice;
		private bool _needUpdateRequiredBuildings;
		/// <summary>
		/// Every UpdatePriceVisualization overwrites this with the full enabled state, which
		/// includes the building lock as well as resources.
		/// </summary>
		private bool _isResourcesEnough = true;

		internal void Initialize(UnitTypeId unitType, GameInfo gameInfo, IUserRealmInfo realmInfo, CreateUnitState.RealmStatsCopy userBalance, TileInfo tile)
		{
			_gameRules = gameInfo.Rules;
			_buildings = gameInfo.Map.Buildings;
			_realmInfo = realmInfo;
			_unitType = unitType;
			_tile = tile;
			_userBalance = userBalance;
			_playerId = gameInfo.Player.Id;
			_limitPrice = _gameRules.GetUnitLimit(unitType);
			_name.text = MessageHelpers.GetUnitLocalizedDescription(_unitType).Name;
			_needUpdateRequiredBuildings = true;
			// Runs one refresh immediately so the entry is filled before Unity's first Update
			// call.
			Update();
		}

		public void OnButtonClicked()
		{
			if (_isResourcesEnough)
			{
				_parent.OnCreateUnitButtonClicked(_unitType);
			}
			// Refreshes after the click so any balance change it caused shows without waiting for
			// the next frame.
			UpdatePriceVisualization();
		}

		public void OnInfoClicked()
		{
			_parent.ParentState.ShoweUnitInfo(_unitType, _unitLevel);
		}

		public void UpdateRequiredBuildings()
		{
			_needUpdateRequiredBuildings = true;
		}

		private void Update()
		{
			// OnDestroy nulls _parent, and this check keeps later frames from reaching the
			// parent's state.
			if (_parent != null)
			{
				UpdateEnabled();
				UpdateUnitLevel();
				UpdatePriceVisualization();
			}
		}

		private void OnDestroy()
		{
			_gameRules = null;
			_buildings = null;
			_realmInfo = null;
			_tile = null;
			_userBalance = null;
			_parent = null;
		}

		private void UpdatePriceVisualization()
		{
			bool isResourceEnough = _userBalance.Resources.IsGreater(_price);
			// The unit's limit cost must fit in the remaining room. A count of 18 with a cost of 2
			// fits a maximum of 20; a cost of 3 does not.
			bool isLimitEnough = _limitPrice + _userBalance.LimitValue <= _userBalance.LimitMax;
			bool enabled = isResourceEnough && isLimitEnough && !_lockObject.activeSelf;

			// A resource shortage takes priority for the tooltip text. When only the lock disables
			// the button, the previous text is kept.
			if (!isResourceEnough)
			{
				_tooltip.LocalizeTextId = "upgrades.upgrade_resource_message";
			}
			else if (!isLimitEnough)
			{
				_tooltip.LocalizeTextId = "upgrades.upgrade_food_limit_message";
			}

			if (!enabled)
			{
				_button.interactable = false;
				_button.image.sprite = _disableSprite;
				_previewImage.color = Color.gray;
			}
			else
			{
				_button.interactable = true;
				_button.image.sprite = _enabledSprite;
				_previewImage.color = Color.white;
			}
			// The tooltip is active only while the button is disabled.
			_tooltip.enabled = !enabled;

			FillResourcesValues(_parent.ParentState.GameResources);

			SetupResourceValueText(_requaredLimit, _limitPrice, isLimitEnough);

			_isResourcesEnough = enabled;
		}

		private void SetupResourceValueText(ResourceValueBehaviour element, int price, bool isResourceEnough)
		{
			element.SetValue(price, isResourceEnough);
		}

		private void UpdateEnabled()
		{
			if (_needUpdateRequiredBuildings)
			{
				RequiredBuildingData building;
				// The TryGet returns true when a requirement is missing, so its negation means all
				// requirements are met. building is read only in that missing case.
				bool hasRequiredBuildings = !_gameRules.TryGetMisingUnitRequiredBuilding(_unitType, _tile.Building, _playerId, _buildings, out building);

				// Objects are toggled and the lock text is formatted only when the lock state
				// differs from what is currently shown.
				if (!_lockObject.activeSelf != hasRequiredBuildings)
				{
					_lockObject.SetActive(!hasRequiredBuildings);
					_resourceRoot.SetActive(hasRequiredBuildings);
					_createTime.Root.SetActive(hasRequiredBuildings);

					if (!hasRequiredBuildings)
					{
						string message = MessageHelpers.GetLocalizedBuildingName(building.Type, 0);
						int needLevel = building.Level;
						_lockText.text = string.Format("create_unit.need_upgrade_building".Localized(), message, needLevel);
					}
				}
				// Cleared so the building lookup runs again only after UpdateRequiredBuildings
				// sets the flag.
				_needUpdateRequiredBuildings = false;
			}
		}

		private void UpdateUnitLevel()
		{
			int level = _realmInfo.GetUnitTypeLevel(_unitType);
			// The price, preview and build time reload only when the realm's level for this unit
			// changes.
			if (_unitLevel != level)
			{
				_unitLevel = level;
				UpgradeCosts unitSpawnCosts = _gameRules.GetUnitSpawnCosts(_unitType, _unitLevel);
				_price = unitSpawnCosts.Price.BasePrice;
				_previewImage.sprite = _parent.ParentState.GameResources.GetUnitPreview(_unitType, _unitLevel);

				_createTime.SetValue(MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(unitSpawnCosts.UpgradeTime)), true);
			}
		}

		private void FillResourcesValues(IGameResources gameResources)
		{
			UpgradeCosts unitSpawnCosts = _gameRules.GetUnitSpawnCosts(_unitType, _unitLevel);
			ResourceArray balance = _userBalance.Resources;
			ResourceArray price = unitSpawnCosts.Price.BasePrice;

			for (int i = 0; i < _resourceBehaviours.Length; i++)
			{
				// Slots beyond the number of price entries are hidden. With 4 slots and a price of
				// 2 resources, slots 2 and 3 are hidden.
				if (i >= price.Count)
				{
					_resourceBehaviours[i].Root.SetActive(false);
					continue;
				}
				ResourceValue priceResource = price[i];
				// Each resource is checked against the balance by type, separately from the
				// whole-price IsGreater check that drives the button.
				bool isResourceEnough = balance[priceResource.Type] >= priceResource.Value;

				_resourceBehaviours[i].SetValue(priceResource.Value, isResourceEnough);
				_resourceBehaviours[i].Icon.sprite = gameResources.GetResourceIcon(priceResource.Type);
			}
			_createTime.SetValue(MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(unitSpawnCosts.UpgradeTime)), true);
		}
	}
}
