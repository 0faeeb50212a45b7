/*
 * Server record of a market offer: what is sold, what is asked in return, and whether it is used.
 */
namespace Garrolor.Game
{
	public sealed class MarketOfferData : RemoteObjectData
	{
		public ResourceTypeId SellResourceType { get; set; }
		public int SellResourceAmount { get; set; }
		public ResourceTypeId PurchaseResourceType { get; set; }
		public int PurchaseResourceAmount { get; set; }
		public bool IsUsed { get; set; }
	}
}
