/*
 * A market offer that trades an amount of one resource for an amount of another, together with its
 * collection. While a use request is under way, a local flag marks the offer as used so it cannot
 * be started twice. EndUse keeps the mark on success and drops it on failure, and fresh server
 * data clears it.
 */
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
		// Used once the client asks to use it, unless the server refuses.
		private bool _isUsing;
		public bool IsUsed { get { return _data.IsUsed || _isUsing; } }

		internal MarketOffer(MarketOfferData data, long timestamp)
			: base(data, timestamp)
		{
			_data = data;
		}

		/// <summary>
		/// Returns false if the offer is already used or being used; a true result has to be
		/// followed by EndUse.
		/// </summary>
		public bool BeginUse()
		{
			if (IsUsed)
			{
				return false;
			}
			_isUsing = true;
			return true;
		}

		public bool EndUse(bool success)
		{
			if (!success)
			{
				_isUsing = false;
			}
			return success;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			_data = (MarketOfferData)data;
			// From here on the server record says whether the offer is used.
			_isUsing = false;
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
