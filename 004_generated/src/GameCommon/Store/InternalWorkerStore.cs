using System.Collections;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// The extra builders sold for hexanite.
	public sealed class InternalWorkerStore : IEnumerable<WorkerStoreItem>
	{
		private WorkerStoreItem[] _items = new WorkerStoreItem[0];
		private long _timestamp;

		public int Count { get { return _items.Length; } }

		public void Create(WorkerStoreInfo info, long timestamp)
		{
			_items = info.Items ?? new WorkerStoreItem[0];
			_timestamp = timestamp;
		}

		public void Sync(WorkerStoreInfo info, long timestamp)
		{
			if (timestamp >= _timestamp)
			{
				Create(info, timestamp);
			}
		}

		public IEnumerator<WorkerStoreItem> GetEnumerator()
		{
			return ((IEnumerable<WorkerStoreItem>)_items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
