/*
 * HeroInfo is a unit that also carries a hero type, catalog id, level and battle stats. These are
 * filled from HeroInfoData at construction and on every later state sync. Before a move it
 * notifies its owning HeroInfoCollection of the new position, then lets the base class apply it.
 * HeroInfoCollection creates each hero with itself as the owner and the unit manager's groups.
 */
namespace Garrolor.Game
{
	public sealed class HeroInfo : UnitBase
	{
		private readonly HeroInfoCollection _heroes;

		private HeroTypeId _type;
		public HeroTypeId Type { get { return _type; } }

		private int _catalogId;
		public int CatalogId { get { return _catalogId; } }

		private LevelInfo _level;
		public LevelInfo Level { get { return _level; } }

		private readonly BattleStats _stats = new BattleStats();
		public BattleStats Stats { get { return _stats; } }

		internal HeroInfo(HeroInfoCollection heroes, UnitGroupManager groupManager, HeroInfoData data, long timestamp)
			: base(groupManager, data, timestamp)
		{
			_heroes = heroes;
			SyncHero(data);
		}

		internal override void SetPosition(TileId position)
		{
			// The collection is told before base.SetPosition, so at that point the hero still
			// reports its old position.
			_heroes.OnUnitPositionWillChange(this, position);
			base.SetPosition(position);
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			SyncHero(data as HeroInfoData);
		}

		private void SyncHero(HeroInfoData data)
		{
			_type = data.Type;
			_catalogId = data.CatalogId;
			_level = data.Level;
			// Stats are synced only when five or more values arrive; otherwise the previous stats
			// stay.
			if (data.Stats != null && data.Stats.Length >= 5)
			{
				_stats.Sync(data.Stats);
			}
			// The common unit data is applied after the hero fields.
			SyncUnitData(data);
		}
	}

	public sealed class HeroInfoCollection : UnitCollection<HeroInfo, HeroInfoData>
	{
		private readonly UnitManager _unitManager;

		internal HeroInfoCollection(UnitManager unitManager)
		{
			_unitManager = unitManager;
		}

		protected override HeroInfo CreateObject(HeroInfoData data, long timestamp)
		{
			return new HeroInfo(this, _unitManager.Groups, data, timestamp);
		}
	}
}
