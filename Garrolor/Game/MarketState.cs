/*
 * Screen state for the market: it parses its push arguments, loads offers once the level is
 * loaded, and runs trades, offer purchases and offer resets as coroutines behind a wait popup.
 * OnPush needs a game-commands object and a tile, and OnInitDependencies supplies the server API.
 * OnLevelLoaded finds the view and starts the load, and OnPop tears all of it down. The view is
 * refreshed after loads and resets, and its tab changes are reported to analytics.
 */
using System;
using System.Collections;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine.UI;

namespace Garrolor.Game
{
	public class MarketState : GarrolorFullscreenStateWithBoostButton
	{
		protected MarketStateBehaviour _stateBehaviour;

		protected IPopupController _waitPopup;

		private GameInfo _gameInfo;

		private IGameCommands _gameCommands;

		private IServerApi _serverApi;

		private TileInfo _tile;

		public void UseMarketOffer(MarketOffer markeoffer)
		{
			StartCoroutine(MakeMarketOfferInternal(markeoffer));
		}

		public void TradeResource(ResourceTypeId myResource, int myResourceStored, ResourceTypeId targetResource)
		{
			StartCoroutine(MakeTradeOfferInternal(myResource, myResourceStored, targetResource));
		}

		#region Boost button implementation

		protected override bool CanBoost
		{
			get
			{
				int price = _gameInfo.Rules.GetMarketResetOffersHexanitePrice();
				// Boosting is offered only when the player's boosters reach the reset price, e.g.
				// 30 boosters against a price of 30 allows it.
				return _gameInfo.RealmStats.Resources.Boosters >= price;
			}
		}

		protected override void Boost()
		{
			StartCoroutine(ResetOffersInternal());
		}

		#endregion Boost button implementation

		#region State overrides

		protected override void OnPush(params object[] args)
		{
			base.OnPush(args);

			foreach (object arg in args)
			{
				if (arg is IGameCommands)
				{
					_gameCommands = arg as IGameCommands;
				}
				else if (arg is TileInfo)
				{
					_tile = arg as TileInfo;
				}
			}
			// Either argument missing makes the push throw, so the coroutines can rely on
			// _gameCommands being set.
			if (_gameCommands == null || _tile == null)
			{
				throw new Exception("IGameCommands and TileInfo are expected as state argument");
			}
			
			_gameInfo = GameInfo.Instance;
		}

		protected override void OnPop()
		{
			base.OnPop();

			_stateBehaviour.TabChanged -= OnStateBehaviourTabChanged;
			
			_gameInfo = null;
			_gameCommands = null;
			_serverApi = null;
			_stateBehaviour = null;
			_waitPopup = null;
			_tile = null;
		}
		
		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();
			_stateBehaviour = ContentManager.GetComponent<MarketStateBehaviour>();
			// StartCoroutine runs LoadOffers up to its first yield, and RefreshContent, which
			// raises TabChanged, comes after that yield, so the subscription below is in place
			// before the first tab event.
			StartCoroutine(LoadOffers());
			_stateBehaviour.TabChanged += OnStateBehaviourTabChanged;
		}
		
		protected override void OnInitDependencies()
		{
			base.OnInitDependencies();
			_serverApi = ResolveDependency<IServerApi>();
		}

		#endregion State overrides

		private IEnumerator LoadOffers()
		{
			if (_waitPopup == null)
			{
                _waitPopup = AppTools.WaitBox();
			}
			IAsyncWaitHandle loadOffersOp = _gameCommands.Market.Sync();
			yield return loadOffersOp.WaitHandle;
			CloseWaitPopupSafely();
			_stateBehaviour.RefreshContent(_gameInfo);
		}

		private IEnumerator MakeTradeOfferInternal(ResourceTypeId myResource, int value, ResourceTypeId targetResource)
		{
			// A non-null _waitPopup doubles as a busy flag: a trade started while another
			// operation's popup is open does nothing, whereas LoadOffers reuses such a popup.
			if (_waitPopup == null)
			{
                _waitPopup = AppTools.WaitBox();
				IAsyncWaitHandle command = _gameCommands.Market.MakeTradeOffer(myResource, value, targetResource);
				yield return command.WaitHandle;
				OnButtonClick(ButtonClickId.Trade);
				CloseWaitPopupSafely();
			}
		}

		private IEnumerator MakeMarketOfferInternal(MarketOffer markeoffer)
		{
			if (_waitPopup == null)
			{
                _waitPopup = AppTools.WaitBox();
				IAsyncWaitHandle command = _gameCommands.Market.UseMarketOffer(markeoffer);
				yield return command.WaitHandle;
				OnButtonClick(ButtonClickId.Trade);
				CloseWaitPopupSafely();
			}
		}

		private IEnumerator ResetOffersInternal()
		{
			if (_waitPopup == null)
			{
				_stateBehaviour.ResetOffersButton.interactable = false;
                _waitPopup = AppTools.WaitBox();
				IAsyncWaitHandle command = _gameCommands.Market.ResetOffers();
				yield return command.WaitHandle;
				CloseWaitPopupSafely();
				_stateBehaviour.RefreshContent(_gameInfo);
				_stateBehaviour.ResetOffersButton.interactable = true;
			}
		}

		private void CloseWaitPopupSafely()
		{
			// The popup is closed and cleared only while the server is connected; otherwise it
			// stays open and the guarded coroutines keep skipping their work.
			if (_waitPopup != null && _serverApi.IsConnected)
			{
				_waitPopup.Close();
				_waitPopup = null;
			}
		}

		private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
		{
			if (_tile != null && _tile.Position == e.Object.Position)
			{
				Exit();
			}
		}

		private void OnStateBehaviourTabChanged(object sender, MarketStateBehaviour.TabChangedEventArgs e)
		{
			if (e != null)
			{
				// Only the two known tabs are logged, each under its own screen name.
				if (e.Tab == MarketStateBehaviour.MarketTab.Market)
				{
					_analyticsGameEvents.LogScreenToGoogleAnalytics("Market_screen");
				}
				else if (e.Tab == MarketStateBehaviour.MarketTab.Offers)
				{
					_analyticsGameEvents.LogScreenToGoogleAnalytics("Market_offers_screen");
				}
			}
		}
	}
}
