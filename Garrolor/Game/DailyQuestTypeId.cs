/*
 * Kinds of daily quest; NotSet, the first, is the enum's default value.
 */
namespace Garrolor.Game
{
	public enum DailyQuestTypeId
	{
		NotSet,
		AttackEnemy,
		BuildUnits,
		CollectBonuses,
		CollectResources,
		DefeatBandits,
		Diplomacy,
		MoveArmy,
	}
}
