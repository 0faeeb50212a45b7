/*
 * Configuration data for units, heroes and battles: per-type level and upgrade costs with stats,
 * move speeds, limits and required buildings, the hero catalog and experience curves, and battle
 * reward factors. The classes only carry values. Level and upgrade entries share level, price and
 * time through UpgradeCosts.
 */
namespace Garrolor.Game
{
	public sealed class UnitEstimations
	{
		public UnitTypeEstimations[] TypeEstimations { get; set; }
		/// <summary>
		/// Unit and hero settings share the same dismiss, cancel and base-speed fields but are
		/// separate types, so code reading one does not see the other.
		/// </summary>
		public float DismissMultiplier { get; set; }
		public float CancelMultiplier { get; set; }
		public int BasicMoveSpeed { get; set; }
	}

	public sealed class UnitTypeEstimations
	{
		public UnitLevelEstimations[] LevelEstimations { get; set; }
		public UnitUpgradeEstimations[] UpgradeEstimations { get; set; }
		public int MoveSpeedMultiplier { get; set; }
		public RequiredBuildingData[] RequiredBuildings { get; set; }
		public bool EnabledForPlayer { get; set; }
		public int Limit { get; set; }
	}

	/// <summary>
	/// Each level entry adds stats and a minimum blacksmith level to the level, price and time it
	/// inherits, while UnitUpgradeEstimations adds nothing.
	/// </summary>
	public sealed class UnitLevelEstimations : UpgradeCosts
	{
		public int[] Stats { get; set; }
		public int MinBlacksmithLevel { get; set; }
	}

	public sealed class UnitUpgradeEstimations : UpgradeCosts
	{
	}

	public sealed class HeroEstimations
	{
		public HeroTypeEstimations[] TypeEstimations { get; set; }
		public HeroCatalogItem[] CatalogEstimations { get; set; }
		public HeroXpEstimations XpEstimations { get; set; }
		public float DismissMultiplier { get; set; }
		public float CancelMultiplier { get; set; }
		public int BasicMoveSpeed { get; set; }
	}

	public sealed class HeroTypeEstimations
	{
		public SqrEstimations[] StatEstimations { get; set; }
		public int MoveSpeedMultiplier { get; set; }
		public int CaptureTime { get; set; }
		public int Limit { get; set; }
	}

	public sealed class HeroXpEstimations
	{
		public int CaptureTileXp { get; set; }
		public SqrEstimations LevelXp { get; set; }
		public SqrEstimations BattleXp { get; set; }
	}

	/// <summary>
	/// A catalog item is one concrete hero on offer, with its own id, level, stats, price and
	/// creation time, gated by a minimum altar level.
	/// </summary>
	public sealed class HeroCatalogItem
	{
		public int Id { get; set; }
		public bool Enabled { get; set; }
		public int Level { get; set; }
		public int[] Stats { get; set; }
		public HeroTypeId Type { get; set; }
		public PriceInfo Price { get; set; }
		public int CreateTime { get; set; }
		public int MinAltarLevel { get; set; }
	}

	public sealed class BattleEstimations
	{
		public float XpA { get; set; }
		public float XpC { get; set; }
		public float HexacoinsA { get; set; }
		public float HexacoinsC { get; set; }
		public float ResourceN { get; set; }
		public float DestroyResourceN { get; set; }
		public float DestroyAllResourceN { get; set; }
		public float[] HexaniteProbability { get; set; }
	}
}
