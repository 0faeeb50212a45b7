namespace Garrolor.Game
{
	public sealed class HeroStoreItem : RemoteObject
	{
		private HeroStoreItemData _data;

		public int HeroId { get { return _data.HeroId; } }
		public HeroTypeId Type { get { return _data.Type; } }
		public bool IsEnabled { get { return _data.Enabled; } }
		public HeroStoreItemStatusId Status { get { return _data.Status; } }
		public LevelInfo Level { get { return _data.Level; } }
		public int[] Stats { get { return _data.Stats; } }
		public ResourceArray Price { get { return _data.Price; } }
		public int CreateTime { get { return _data.CreateTime; } }

		internal HeroStoreItem(HeroStoreItemData data, long timestamp)
			: base(data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			_data = (HeroStoreItemData)data;
		}
	}

	// The heroes the altar offers.
	public sealed class HeroStoreItemCollection : RemoteObjectCollection<HeroStoreItem, HeroStoreItemData>
	{
		internal HeroStoreItemCollection()
			: base(16)
		{
		}

		public void Reset(HeroStoreItemData[] items, long timestamp)
		{
			Sync(items, timestamp);
		}

		protected override HeroStoreItem CreateObject(HeroStoreItemData data, long timestamp)
		{
			return new HeroStoreItem(data, timestamp);
		}
	}
}
