/*
 * Keeps the worker store's items as an array rebuilt from server info. Create always replaces the
 * array, while Sync replaces it only for a timestamp no older than the last one applied. The
 * purchased worker is the first item whose status is Sold, and the items are enumerated through
 * their interface type.
 */
using System.Collections;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// The extra builders sold for hexanite.
	public sealed class InternalWorkerStore : IInternalWorkerStoreInfo
	{
		private InternalWorkerStoreItem[] _items = new InternalWorkerStoreItem[0];
		private long _timestamp;

		public int Count { get { return _items.Length; } }

		public void Create(WorkerStoreInfo info, long timestamp)
		{
			// A null item list gives an empty store instead of failing.
			var items = info.Items ?? new WorkerStoreItem[0];
			_items = new InternalWorkerStoreItem[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				_items[i] = new InternalWorkerStoreItem(items[i]);
			}
			_timestamp = timestamp;
		}

		public void Sync(WorkerStoreInfo info, long timestamp)
		{
			// An equal timestamp still applies, so a repeated update replaces the items; an older
			// one is dropped.
			if (timestamp >= _timestamp)
			{
				Create(info, timestamp);
			}
		}

		public bool ContainsPurchasedWorker()
		{
			return GetPurchasedWorkerId() != null;
		}

		public string GetPurchasedWorkerId()
		{
			// Items are checked in order, so only the first purchased item's id is returned.
			foreach (var item in _items)
			{
				if (item.IsPurchased)
				{
					return item.Id;
				}
			}
			return null;
		}

		public IEnumerator<IInternalWorkerStoreItem> GetEnumerator()
		{
			return ((IEnumerable<IInternalWorkerStoreItem>)_items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
