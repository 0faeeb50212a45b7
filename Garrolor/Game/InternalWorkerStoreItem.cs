using System;

namespace Garrolor.Game
{
	// An extra builder of the internal store; its time left counts down from when the server sent it.
	public sealed class InternalWorkerStoreItem : IInternalWorkerStoreItem
	{
		private readonly WorkerStoreItem _data;
		private readonly long _receiveTime;

		public string Id { get { return _data.Id; } }
		public bool IsPurchased { get { return _data.Status == WorkerStoreItemStatusId.Sold; } }

		public int Timeout
		{
			// Counts down from the server's Timeout by the time since this item was made, never
			// below 0: Timeout 60 made 20 ago gives 40.
			get { return (int)Math.Max(0, _data.Timeout - (DateTimeHelpers.UnixNow - _receiveTime)); }
		}

		internal InternalWorkerStoreItem(WorkerStoreItem data)
		{
			_data = data;
			_receiveTime = DateTimeHelpers.UnixNow;
		}
	}
}
