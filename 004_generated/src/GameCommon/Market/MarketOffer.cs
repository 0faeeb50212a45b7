using System.Linq;

namespace Garrolor.Game
{
	public sealed class MarketOffer : RemoteObject
	{
		private MarketOfferData _data;

		public ResourceTypeId SellResourceType { get { return _data.SellResourceType; } }
		public int SellResourceAmount { get { return _data.SellResourceAmount; } }
		public ResourceTypeId PurchaseResourceType { get { return _data.PurchaseResourceType; } }
		public int PurchaseResourceAmount { get { return _data.PurchaseResourceAmount; } }
		public bool IsUsed { get { return _data.IsUsed; } }

		internal MarketOffer(MarketOfferData data, long timestamp)
			: base(data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			_data = (MarketOfferData)data;
		}
	}

	public sealed class MarketOfferCollection : RemoteObjectCollection<MarketOffer, MarketOfferData>
	{
		internal MarketOfferCollection()
			: base(16)
		{
		}

		public MarketOffer[] ToArray()
		{
			return this.ToArray<MarketOffer>();
		}

		protected override MarketOffer CreateObject(MarketOfferData data, long timestamp)
		{
			return new MarketOffer(data, timestamp);
		}
	}
}
