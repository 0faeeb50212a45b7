/*
 * Plain data shapes of a battle task as synced from remote state: who attacks whom, the
 * preparation time, the live state of both armies and the wall, and the result with losses, levels
 * and rewards. They hold no logic, and UnitBattle reads them with fallbacks for null.
 */
namespace Garrolor.Game
{
	public sealed class UnitBattleData : UnitTaskData
	{
		public int UserId { get; set; }
		public int TargetUserId { get; set; }
		public int PreparationTime { get; set; }
		public BattleState State { get; set; }
		public BattleResult Result { get; set; }
		public int[] OtherGroupIds { get; set; }
		public int[] OtherBuildingIds { get; set; }
	}

	/// <summary>
	/// BattleState is a struct, so each copy is a separate value, but its army states are classes
	/// and are shared by reference.
	/// </summary>
	public struct BattleState
	{
		public int Seed { get; set; }
		public BattleArmyState ArmyState { get; set; }
		public BattleArmyState TargetArmyState { get; set; }
		public BattleWallState WallState { get; set; }
	}

	public sealed class BattleArmyState
	{
		public int[] InitialUnits { get; set; }
		public int[] InitialHeroes { get; set; }
		public int Score { get; set; }
		/// <summary>
		/// UnitBattle sums Units and Heroes to get an army's unit count and treats either array as
		/// empty when it is null.
		/// </summary>
		public int[] Units { get; set; }
		public int[] Heroes { get; set; }
		public int[] Buildings { get; set; }
		public int TileBuildingId { get; set; }
		public int TileBuildingHealth { get; set; }
	}

	public struct BattleWallState
	{
		public int Health { get; set; }
	}

	public sealed class BattleResult
	{
		public int[] InitialUnits { get; set; }
		public int[] InitialHeroes { get; set; }
		public int[] UnitsLost { get; set; }
		public int[] HeroesLost { get; set; }
		public int[] TargetUnitsLost { get; set; }
		public int[] TargetHeroesLost { get; set; }
		public int[] UnitLevels { get; set; }
		public int[] TargetUnitLevels { get; set; }
		public int[] TargetInitialUnits { get; set; }
		public int[] TargetInitialHeroes { get; set; }
		public BattleResultStatusId Status { get; set; }
		public RewardInfo Rewards { get; set; }
	}
}
