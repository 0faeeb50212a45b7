/*
 * Holds the store's product list and the worker store's items as plain data objects filled in from
 * the server. StoreInfo.Sync swaps in a whole new item array when its timestamp is not older than
 * the one held. The indexer, Count and the enumerator all read that array and treat a null array
 * as empty. StoreItem derives its bonus and total amounts from its resource fields, and each small
 * result class carries a single answer value.
 */
using System.Collections;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// The platform store's products; the game keeps the last list the server sent.
	public sealed class StoreInfo : IStoreInfo
	{
		/// <summary>
		/// Timestamp of the list now held. It starts at 0, so the first Sync with any non-negative
		/// timestamp is taken.
		/// </summary>
		private long _timestamp;

		public StoreItem[] Items { get; set; }

		public int Count { get { return Items != null ? Items.Length : 0; } }

		public IStoreItem this[string productId]
		{
			get
			{
				if (Items != null)
				{
					foreach (var item in Items)
					{
						if (item.ProductId == productId)
						{
							return item;
						}
					}
				}
				// The search compares ids for exact equality and returns the first match. A
				// missing id, or a null Items array, throws here instead of returning null.
				throw new KeyNotFoundException(productId);
			}
		}

		public void Sync(StoreInfo info, long timestamp)
		{
			// An equal timestamp still replaces the list and only an older one is ignored. The
			// array reference is shared with info, not copied.
			if (timestamp >= _timestamp)
			{
				Items = info.Items;
				_timestamp = timestamp;
			}
		}

		public IEnumerator<IStoreItem> GetEnumerator()
		{
			return ((IEnumerable<IStoreItem>)(Items ?? new StoreItem[0])).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public sealed class StoreItem : IStoreItem
	{
		public string ProductId { get; set; }
		public StoreItemId PurchaseItem { get; set; }
		public ResourceTypeId ResourceType { get; set; }
		public int ResourceAmount { get; set; }
		public int ResourceBonusAmount { get; set; }
		public StoreItemTagId Tag { get; set; }
		public int SalePercents { get; set; }
		public int SaleTimeout { get; set; }

		public int BonusAmount { get { return ResourceBonusAmount; } }
		/// <summary>
		/// Example: 100 base plus 20 bonus gives a total of 120.
		/// </summary>
		public int TotalAmount { get { return ResourceAmount + ResourceBonusAmount; } }

		// Not sent by the server: the platform store's price.
		public decimal Price { get; set; }
		public string PriceTag { get; set; }
	}

	public sealed class StoreOrderId
	{
		public string Result { get; set; }
	}

	public sealed class StoreResult
	{
		public StoreErrorId Result { get; set; }
	}

	public sealed class WorkerStoreInfo
	{
		public WorkerStoreItem[] Items { get; set; }
	}

	public sealed class WorkerStoreItem
	{
		public string Id { get; set; }
		public WorkerStoreItemStatusId Status { get; set; }
		public bool Enabled { get; set; }
		public bool Sale { get; set; }
		public int Timeout { get; set; }
	}
}
