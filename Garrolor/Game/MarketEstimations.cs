/*
 * Data shapes for market estimates: for each resource, a list of exchange rates given as two
 * integer values, and the price of resetting offers. A separate set lists the workers of the
 * internal store, each with its price, sale price, time and whether it is enabled.
 */
namespace Garrolor.Game
{
	public sealed class MarketEstimations
	{
		public MarketResourceEstimations[] Resources { get; set; }
		public PriceInfo ResetOffersPrice { get; set; }
	}

	public sealed class MarketResourceEstimations
	{
		public MarketResourceExchangeRate[] TradeValues { get; set; }
	}

	public sealed class MarketResourceExchangeRate
	{
		public int Value1 { get; set; }
		public int Value2 { get; set; }
	}

	public sealed class InternalStoreWorkerEstimations
	{
		public InternalStoreWorkerInfo[] Workers { get; set; }
	}

	public sealed class InternalStoreWorkerInfo
	{
		public string Id { get; set; }
		public MarketWorkerTypeId Type { get; set; }
		public ResourceArray Price { get; set; }
		public ResourceArray SalePrice { get; set; }
		public int Time { get; set; }
		public bool Enabled { get; set; }
	}
}
