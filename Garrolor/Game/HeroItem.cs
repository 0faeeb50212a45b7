/*
 * Keeps a client-side copy of a hero item, refreshed from HeroItemData both at construction and
 * whenever the base class calls SyncState. The owning hero is not part of that data: it is set
 * separately through SetOwner, and IsEquipped is derived only from whether an owner is set.
 */
namespace Garrolor.Game
{
	public sealed class HeroItem : RemoteObject
	{
		private int _userId;
		public int UserId { get { return _userId; } }

		private int _typeId;
		public int TypeId { get { return _typeId; } }

		private HeroItemSlotId _slot;
		public HeroItemSlotId Slot { get { return _slot; } }

		private HeroItemQualityId _quality;
		public HeroItemQualityId Quality { get { return _quality; } }

		private HeroInfo _hero;
		public HeroInfo Owner { get { return _hero; } }

		public bool IsEquipped { get { return _hero != null; } }

		internal HeroItem(HeroItemData data, long timestamp)
			: base(data, timestamp)
		{
			SyncItemData(data);
		}

		internal void SetOwner(HeroInfo hero)
		{
			if (hero != _hero)
			{
				_hero = hero;
			}
		}

		/// <summary>
		/// Expects a HeroItemData; any other proxy type becomes null through the as cast, and
		/// SyncItemData then throws when it reads the fields.
		/// </summary>
		protected override void SyncState(IRemoteObjectProxy data)
		{
			SyncItemData(data as HeroItemData);
		}

		private void SyncItemData(HeroItemData data)
		{
			_userId = data.UserId;
			_typeId = data.CatalogId;
			_slot = data.Slot;
			_quality = data.Quality;
		}
	}
}
