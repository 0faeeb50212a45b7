/*
 * Groups pending task records by kind, each kind in its own dictionary keyed by task id (an int
 * alias). The properties are get-only, so the dictionaries themselves cannot be replaced, but
 * callers add and remove entries directly. No method here keeps the dictionaries consistent with
 * each other.
 */
using System.Collections.Generic;
using TaskId = System.Int32;

namespace Garrolor.Game
{
	public class TaskManagerData
	{
		public Dictionary<TaskId, HeroSpawnData> HeroSpawns { get; } = new Dictionary<TaskId, HeroSpawnData>();
		public Dictionary<TaskId, UnitSpawnData> UnitSpawns { get; } = new Dictionary<TaskId, UnitSpawnData>();
		public Dictionary<TaskId, UnitRouteData> Routes { get; } = new Dictionary<TaskId, UnitRouteData>();
		public Dictionary<TaskId, UnitNpcRouteData> RoutesNpc { get; } = new Dictionary<int, UnitNpcRouteData>();
		public Dictionary<TaskId, UnitCaptureData> Captures { get; } = new Dictionary<int, UnitCaptureData>();
		public Dictionary<TaskId, UnitMergeData> Merges { get; } = new Dictionary<int, UnitMergeData>();
		public Dictionary<TaskId, UnitBattleData> Battles { get; } = new Dictionary<int, UnitBattleData>();
		public Dictionary<TaskId, TileRoadsConstructionData> Roads { get; } = new Dictionary<int, TileRoadsConstructionData>();
		public Dictionary<TaskId, TileBuildingConstructionData> Buildings { get; } = new Dictionary<int, TileBuildingConstructionData>();
		public Dictionary<TaskId, RealmUpgradeData> RealmUpgrades { get; } = new Dictionary<int, RealmUpgradeData>();
		public Dictionary<TaskId, UnitUpgradeData> UnitUpgrades { get; } = new Dictionary<int, UnitUpgradeData>();
	}
}
