/*
 * Plain settable data holders for game rules. GameRulesData groups the estimation tables of each
 * game area, and GlobalGameRulesData holds a rule that lies outside a world. PriceInfo pairs a
 * base price with a boost price. SqrEstimations holds three integers, A, B and C, and
 * RequiredBuildingData names a building type with a level. None of them carries logic; other code
 * reads their values.
 */
namespace Garrolor.Game
{
	public sealed class GameRulesData
	{
		public UserEstimations UserEstimations { get; set; }
		public RatingEstimations RatingEstimations { get; set; }
		public TileEstimations TileEstimations { get; set; }
		public TileBuildingEstimations BuildingEstimations { get; set; }
		public TileRoadEstimations RoadEstimations { get; set; }
		public RealmUpgradeEstimations RealmUpgradeEstimations { get; set; }
		public MarketEstimations MarketEstimations { get; set; }
		public InternalStoreWorkerEstimations InternalStoreEstimations { get; set; }
		public UnitEstimations UnitEstimations { get; set; }
		public HeroEstimations HeroEstimations { get; set; }
		public BattleEstimations BattleEstimations { get; set; }
	}

	public sealed class GlobalGameRulesData
	{
		public ResourceArray FbLoginBonus { get; set; }
	}

	public struct PriceInfo
	{
		public ResourceArray BasePrice { get; set; }
		public ResourceArray BoostPrice { get; set; }
	}

	public sealed class SqrEstimations
	{
		public int A { get; set; }
		public int B { get; set; }
		public int C { get; set; }
	}

	public sealed class RequiredBuildingData
	{
		public TileBuildingId Type { get; set; }
		public int Level { get; set; }
	}
}
