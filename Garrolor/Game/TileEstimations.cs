/*
 * Tables of balance values for tiles, buildings and roads, read from the server. They are
 * organised per tile type, per building type and level, and per road level, with multipliers for
 * destroying, cancelling or capturing. The level entries for buildings and roads inherit from
 * UpgradeCosts.
 */
namespace Garrolor.Game
{
	public sealed class TileEstimations
	{
		public TileTypeEstimations[] TypeEstimations { get; set; }
	}

	public sealed class TileTypeEstimations
	{
		/// <summary>
		/// An int here, while the building and road multipliers below are floats.
		/// </summary>
		public int MoveSpeedMultiplier { get; set; }
		public ResourceTypeId[] Resources { get; set; }
	}

	public sealed class TileBuildingEstimations
	{
		public TileBuildingTypeEstimations[] TypeEstimations { get; set; }
		public float DestroyMultiplier { get; set; }
		public float CancelMultiplier { get; set; }
		public float CaptureMultiplier { get; set; }
	}

	public sealed class TileBuildingTypeEstimations
	{
		public TileBuildingLevelEstimations[] LevelEstimations { get; set; }
		public int[] MaxCountTable { get; set; }
	}

	public sealed class TileBuildingLevelEstimations : UpgradeCosts
	{
		public ResourceArray[] Income { get; set; }
		public int Limit { get; set; }
		public int StorageCapacity { get; set; }
		public int UnitCapacity { get; set; }
		public int[] UnitBonusStats { get; set; }
		public int[] BattleStats { get; set; }
		public int BattleRadius { get; set; }
		public float CaptureBoosterProbability { get; set; }
	}

	public sealed class TileRoadEstimations
	{
		public TileRoadLevelEstimations[] LevelEstimations { get; set; }
		public float DestroyMultiplier { get; set; }
		public float CancelMultiplier { get; set; }
		public int MoveSpeedMultiplierB { get; set; }
		public int MoveSpeedMultiplierC { get; set; }
	}

	/// <summary>
	/// Adds nothing of its own, so a road level holds only what UpgradeCosts holds.
	/// </summary>
	public sealed class TileRoadLevelEstimations : UpgradeCosts
	{
	}
}
