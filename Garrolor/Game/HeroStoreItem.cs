/*
 * HeroStoreItem wraps the latest HeroStoreItemData and reads every property straight from it. A
 * sync that swaps the data therefore changes all values at once. HeroStoreItemCollection creates
 * these items, and its Reset simply forwards to the base Sync.
 */
namespace Garrolor.Game
{
	public sealed class HeroStoreItem : RemoteObject
	{
		private HeroStoreItemData _data;

		public int HeroId { get { return _data.HeroId; } }
		public HeroTypeId Type { get { return _data.Type; } }
		public bool IsEnabled { get { return _data.Enabled; } }
		public HeroStoreItemStatusId Status { get { return _data.Status; } }
		public int Level { get { return _data.Level.Level; } }
		public BattleStats Stats
		{
			get
			{
				// A new object is built on each read, so changes made to a returned BattleStats
				// are not kept. It stays empty when fewer than five values came.
				var stats = new BattleStats();
				if (_data.Stats != null && _data.Stats.Length >= 5)
				{
					stats.Sync(_data.Stats);
				}
				return stats;
			}
		}
		public ResourceArray Price { get { return _data.Price; } }
		public int CreateTime { get { return _data.CreateTime; } }

		internal HeroStoreItem(HeroStoreItemData data, long timestamp)
			: base(data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			// The whole data object is replaced, not merged.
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
