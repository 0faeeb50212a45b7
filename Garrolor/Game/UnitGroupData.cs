/*
 * Remote data of a unit group (owner, tile, status, level and per-type unit counts), plus the
 * state messages that deliver group lists alongside spawn tasks or hero info.
 */
namespace Garrolor.Game
{
	public sealed class UnitGroupData : RemoteObjectData
	{
		public int UserId { get; set; }
		public TileId Position { get; set; }
		public UnitStatusId Status { get; set; }
		public int Level { get; set; }
		public UnitArray Units { get; set; }
	}

	public sealed class UnitState
	{
		public UnitGroupData[] Groups { get; set; }
	}

	public sealed class UnitSpawnState
	{
		public UnitSpawnData[] Tasks { get; set; }
		public UnitSpawnData NextTask { get; set; }
		public UnitGroupData[] Groups { get; set; }
	}

	public sealed class UnitHeroState
	{
		public HeroInfoData[] Heroes { get; set; }
		public UnitGroupData[] Groups { get; set; }
	}
}
