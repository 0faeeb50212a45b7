/*
 * Wraps the market server calls (fetch offers, use an offer, trade, reset offers) in coroutines.
 * Each coroutine is turned into an IAsyncWaitHandle by UnityUtility.CreateWaitObject, so callers
 * can wait for it. Successful replies update GameInfo.Market or raise game events. Failed use and
 * trade requests are logged as warnings. Initialize must run before any call.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	internal class MarketCommands : UnityMonoBehaviour, IGameCommands_Market
	{
		private IConsole _console;
		private IServerApi _serverApi;
		private IGameEvents _gameEvents;
		private GameInfo _gameInfo;

		public void Initialize(GameInfo gameInfo)
		{
			_console = ResolveDependency<IConsole>();
			_serverApi = ResolveDependency<IServerApi>();
			_gameEvents = ResolveDependency<IGameEvents>();
			_gameInfo = gameInfo;
		}

		public IAsyncWaitHandle Sync()
		{
			return UnityUtility.CreateWaitObject(this, GetMarketOffersInternal());
		}

		public IAsyncWaitHandle UseMarketOffer(MarketOffer marketOffer)
		{
			if (marketOffer == null)
			{
				throw new System.ArgumentException("marketOffer");
			}
			return UnityUtility.CreateWaitObject(this, UserMarketOfferInternal(marketOffer));
		}

		/// <summary>
		/// The request is rejected when both resources are the same, when either side is Nothing,
		/// or when the value is zero. Other values, negative ones included, are passed on.
		/// </summary>
		public IAsyncWaitHandle MakeTradeOffer(ResourceTypeId myResource, int value, ResourceTypeId targetResource)
		{
			if (myResource == targetResource || myResource == ResourceTypeId.Nothing || targetResource == ResourceTypeId.Nothing || value == 0)
			{
				throw new System.ArgumentException(string.Format("Incorect argument myResource={0}, targetResource={1}, value={2}", myResource, targetResource, value));
			}
			return UnityUtility.CreateWaitObject(this, MakeTradeOfferInternal(myResource, value, targetResource));
		}

		public IAsyncWaitHandle ResetOffers()
		{
			return UnityUtility.CreateWaitObject(this, ResetOffersInternal());
		}

		#region Async server api wrappers

		private IEnumerator GetMarketOffersInternal()
		{
			IServerRequest<ServerApiData.DataArray<MarketOfferData>> request = _serverApi.GetMarketOffers();
			yield return request.WaitHandle;
			if (request.IsCompletedSuccessfully)
			{
				_gameInfo.Market.Sync(request.Result.Objects, request.Timestamp);
			}
		}

		/// <summary>
		/// BeginUse marks the offer before the request, and EndUse receives the success flag and
		/// decides whether the completion branch runs. If Imperials were sold, the buy event
		/// reports the purchased resource and amount. Otherwise, the sale event reports the sold
		/// resource and amount. The offer is then synced with the server's reply.
		/// </summary>
		private IEnumerator UserMarketOfferInternal(MarketOffer marketOffer)
		{
			marketOffer.BeginUse();
			IServerRequest<MarketOfferData> request = _serverApi.UseMarketOffer(marketOffer.Id);
			yield return request.WaitHandle;
			if (marketOffer.EndUse(request.IsCompletedSuccessfully))
			{
				if(marketOffer.SellResourceType == ResourceTypeId.Imperials)
				{
					_gameEvents.MarketOfferBayComplite(marketOffer.PurchaseResourceType, marketOffer.PurchaseResourceAmount);
				}
				else
				{
					_gameEvents.MarketOfferSaleComplite(marketOffer.SellResourceType, marketOffer.SellResourceAmount);
				}
				marketOffer.Sync(request.Result, request.Timestamp);
			}
			else
			{
				LogError("UseMarketOffer", marketOffer);
			}
		}

		private IEnumerator MakeTradeOfferInternal(ResourceTypeId myResource, int value, ResourceTypeId targetResource)
		{
			IServerRequest request = _serverApi.Trade(myResource, value, targetResource);
			yield return request.WaitHandle;
			if (request.IsCompletedSuccessfully)
			{
				if (myResource == ResourceTypeId.Imperials)
				{
					MarketResourceExchangeRate rule = _gameInfo.Rules.GetTradeData(myResource, targetResource);
					// Integer division happens before multiplication. With Value1 20 and Value2 3,
					// a value of 100 gives 100/20*3 = 15, and a value of 110 also gives 15. A zero
					// Value1 yields 0 instead of dividing.
					int receiveValue = rule.Value1 != 0 ? value / rule.Value1 * rule.Value2 : 0;
					_gameEvents.MarketTradeBayComplite(targetResource, receiveValue);
				}
				else
				{
					// Trades that do not spend Imperials report the resource and amount given
					// away, not what was received.
					_gameEvents.MarketTradeSaleComplite(myResource, value);
				}
			}
			else
			{
				LogError("MakeTradeOffer", myResource);
			}
		}

		/// <summary>
		/// The reply carries the new offer list, which is applied the same way as in
		/// GetMarketOffersInternal.
		/// </summary>
		private IEnumerator ResetOffersInternal()
		{
			IServerRequest<ServerApiData.DataArray<MarketOfferData>> request = _serverApi.ResetMarketOffers();
			yield return request.WaitHandle;
			if (request.IsCompletedSuccessfully)
			{
				_gameInfo.Market.Sync(request.Result.Objects, request.Timestamp);
			}
		}

		#endregion

		#region Private helper methods

		/// <summary>
		/// The warning is attributed to the IGameCommands component on the same GameObject.
		/// </summary>
		private void LogError(string method, object context)
		{
			_console.LogWarning(this.GetComponent<IGameCommands>(), "{0} failed for {1}", new object[] { method, context });
		}

		#endregion
	}
}
