/*
 * View for the market state, built from three parts. A two-tab control switches between the
 * exchange panel and the offers panel. A row per resource shows the player's stock, and a HUD
 * container's buy and boost events are passed through. RefreshContent is the entry point: its
 * first call builds the resource rows and plays the appear animation, and every call refreshes
 * both panels and reselects the active tab, which raises TabChanged. Update then mirrors realm
 * stats into the HUD and the rows each frame. Tutorial-marked members expose controls and let
 * tutorial worlds hide the boost panel.
 */
using System;
using System.Collections.Generic;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class MarketStateBehaviour : TabControlBehaviour<MarketState>, IBoostButtonHolder, IResourcesHudContainer
	{
		#region TabChanged event args

		public class TabChangedEventArgs : EventArgs
		{
			public MarketTab Tab { get; set; }
		}

		#endregion TabChanged event args

		#region TabIndex

		/// <summary>
		/// Values are cast to and from tab indices, so their order must match the tabs' order:
		/// Market is index 0 and Offers index 1.
		/// </summary>
		public enum MarketTab
		{
			Market,
			Offers,
		}

		#endregion TabIndex

		#region Inspector properties

		[Header("Content")]
		[SerializeField]
		private MarketDialogDropdownBehaviour _offersBehaviour;

		[SerializeField]
		private MarketDialogExchangeBehaviour _marketBehaviour;

		[Header("Resources")]
		[SerializeField]
		private Transform _resourcesContentRoot;

		[SerializeField]
		private ResourceValueBehaviour _resourcePrefab;

		[SerializeField]
		private BoostButtonHolderBehaviour _hudContainer;

		[SerializeField]
		private FadeUiAnimation _appearAnimation;

		[Header("Localization")]
		[SerializeField]
		private Text _backButtontext;

		[SerializeField]
		private Text _buyTabText;

		[SerializeField]
		private Text _sellTabText;

		[SerializeField]
		private Text _resourcesText;

		[SerializeField]
		private Text _resetButtonText;

		[SerializeField]
		private Text _resetPriceButtonText;

		[SerializeField]
		private Text _tradeButtonText;

		[SerializeField]
		private Text _myResourcesText;

		[SerializeField]
		private Text _targetResourcesText;

		[SerializeField]
		private Text _tradeDescriptionText;

		[Header("UI elements")]
		[SerializeField]
		private Button _resetOffersButton;

		[SerializeField]
		private Button _backButton;

		[SerializeField]
		[Tutorial]
		private RectTransform _boostPanel;

		#endregion Inspector properties

		#region Private fields

		/// <summary>
		/// Rows built by FillPlayerResources, one per resource type other than Hexanite.
		/// </summary>
		private readonly List<ResourceValueBehaviour> _resources = new List<ResourceValueBehaviour>();

		private RealmStatistics _realmStats;

		/// <summary>
		/// False until the first RefreshContent; while false, tab changes neither switch panels nor
		/// raise TabChanged.
		/// </summary>
		private bool _isInitialized;

		#endregion Private fields

		#region Public events

		public event EventHandler BuyHexaniteClicked
		{
			add { _hudContainer.BuyHexaniteClicked += value; }
			remove { _hudContainer.BuyHexaniteClicked -= value; }
		}

		public event EventHandler BoostClicked
		{
			add { _hudContainer.BoostClicked += value; }
			remove { _hudContainer.BoostClicked -= value; }
		}
		
		public event EventHandler<TabChangedEventArgs> TabChanged
		{
			add { _tabChanged += value; }
			remove { _tabChanged -= value; }
		}

		/// <summary>
		/// Backing field for TabChanged, kept explicit so OnTabIndexChanged can check for
		/// subscribers and invoke it.
		/// </summary>
		private EventHandler<TabChangedEventArgs> _tabChanged;

		#endregion Public events

		#region Public tutorial properties

		[Tutorial]
		public bool IsAppearAnimationFinished 
		{
			get { return _appearAnimation.IsFinished; }
		}

		[Tutorial]
		public Button BackButton
		{
			get { return _backButton; }
		}

		[Tutorial]
		public void HideBoostPanelInTutorial()
		{
			if (GameInfo.Instance.World.Type == WorldTypeId.Tutorial1 || GameInfo.Instance.World.Type == WorldTypeId.Tutorial2 ||
					GameInfo.Instance.World.Type == WorldTypeId.Tutorial3)
			{
				_boostPanel.gameObject.SetActive(false);
				RectTransform hudRect = (RectTransform)_hudContainer.transform;
				// Shrinks the HUD by the hidden panel's width; e.g. a 600-wide HUD with a 150-wide
				// panel becomes 450 wide.
				hudRect.sizeDelta = new Vector2(hudRect.sizeDelta.x - _boostPanel.rect.width, hudRect.sizeDelta.y);
			}
		}

		public Button ResetOffersButton
		{
			get { return _resetOffersButton; }
		}

		#endregion Public tutorial properties

		#region Init methods

		public void RefreshContent(GameInfo gameInfo)
		{
			_realmStats = gameInfo.RealmStats;
			// Rows and the appear animation are created only once; later calls reuse the rows,
			// whose values Update keeps current.
			if (!_isInitialized)
			{
				FillPlayerResources(ParentState.GameResources);
				_appearAnimation.Play();
			}
			_offersBehaviour.RefreshContent(gameInfo);
			_marketBehaviour.RefreshContent(gameInfo);
			_isInitialized = true;
			// Both panels are hidden, then OnTabIndexChanged reactivates only the active one;
			// _isInitialized is set just before so that call passes its guard.
			_marketBehaviour.gameObject.SetActive(false);
			_offersBehaviour.gameObject.SetActive(false);

			int price = gameInfo.Rules.GetMarketResetOffersHexanitePrice();
			_resetPriceButtonText.text = price.ToString();

			OnTabIndexChanged(ActiveTabIndex);
		}

		[Tutorial]
		public Button GetClickAreaForResource(ResourceTypeId resourceType)
		{
			ResourceValueBehaviour result = _resources.Find(value => value.ResourceType == resourceType);
			// Only types with a row get a button, so Hexanite, or any type before the first
			// refresh, returns null.
			if (result != null)
			{
				return _marketBehaviour.GetResourceButtonPrefab(resourceType).ResourceButton;
			}
			return null;
		}

		[Tutorial]
		public MarketDialogExchangeBehaviour GetMarketDialogExchangeBehaviour()
		{
			return _marketBehaviour;
		}

		#endregion Init methods

		#region HUD container API

		public Canvas HudCanvas
		{
			get { return _hudContainer.HudCanvas; }
		}

		public Transform HexanitesPivot
		{
			get { return _hudContainer.HexanitesPivot; }
		}

		#endregion HUD container API

		#region MonoBehaviour events

		protected override void Start()
		{
			base.Start();

			LocalizeStaticText();
		}

		private void Update()
		{
			// Nothing is pushed until RefreshContent has supplied realm stats.
			if (_realmStats != null)
			{
				_hudContainer.Hud.SetResource(_realmStats.Resources);
				_hudContainer.Hud.SetStorage(_realmStats.StorageFilling, _realmStats.TotalStorageCapacity);
				
				for (int i = 0; i < _resources.Count; i++)
				{
					ResourceValueBehaviour resourceBehaviour = _resources[i];
					// Values are re-read every frame rather than on change, so rows follow
					// resource updates without any subscription.
					resourceBehaviour.SetValue(_realmStats.Resources[resourceBehaviour.ResourceType], true);
				}
			}
		}

		#endregion MonoBehaviour events

		protected override void OnTabIndexChanged(int tabIndex)
		{
			base.OnTabIndexChanged(tabIndex);

			if (_isInitialized)
			{
				// Example: tab index 1 hides the exchange panel, shows the offers panel and raises
				// TabChanged with MarketTab.Offers.
				_marketBehaviour.gameObject.SetActive(tabIndex == (int)MarketTab.Market);
				_offersBehaviour.gameObject.SetActive(tabIndex == (int)MarketTab.Offers);

				TabChangedEventArgs args = new TabChangedEventArgs()
				{
					Tab = (MarketTab)tabIndex,
				};

				if (_tabChanged != null)
				{
					_tabChanged(this, args);
				}
			}
		}

		private void LocalizeStaticText()
		{
			_backButtontext.text = UnityExtensions.Localized("buttons.back").ToUpper();
			_buyTabText.text = UnityExtensions.Localized("buttons.market").ToUpper();
			_sellTabText.text = UnityExtensions.Localized("buttons.offers").ToUpper();
			_resourcesText.text = UnityExtensions.Localized("market_state.resource_header");
			_resetButtonText.text = UnityExtensions.Localized("buttons.reset").ToUpper();
			_tradeButtonText.text = UnityExtensions.Localized("buttons.trade").ToUpper();
			_myResourcesText.text = UnityExtensions.Localized("market_state.my_resources");
			_targetResourcesText.text = UnityExtensions.Localized("market_state.target_resources");
			_tradeDescriptionText.text = UnityExtensions.Localized("market_state.trade_description");
		}

		private void FillPlayerResources(IGameResources gameResources)
		{
			_resources.Clear();

			Array types = Enum.GetValues(typeof(ResourceTypeId));
			foreach (ResourceTypeId item in types)
			{
				if (item == ResourceTypeId.Hexanite)
				{
					continue;
				}
				ResourceValueBehaviour resourceBehaviour = Instantiate(_resourcePrefab);
				resourceBehaviour.SetValue(_realmStats.Resources[item], true);
				resourceBehaviour.Icon.sprite = gameResources.GetResourceIcon(item);
				resourceBehaviour.ResourceType = item;
				// Passing false keeps the prefab's local position, rotation and scale under the
				// new parent rather than its world placement.
				resourceBehaviour.transform.SetParent(_resourcesContentRoot, false);
				resourceBehaviour.Root.SetActive(true);
				_resources.Add(resourceBehaviour);

				// The tooltip is optional on the prefab; rows without it are left as they are.
				TooltipController tooltipController = resourceBehaviour.GetComponent<TooltipController>();
				if (tooltipController != null)
				{
					tooltipController.LocalizeTextId = MessageHelpers.GetTooltipContentIdFromResourceType(item);
				}
			}
		}
	}
}
