/*
 * Battle stat identifiers; none has an explicit value, so they are numbered from zero in
 * declaration order.
 */
namespace Garrolor.Game
{
	public enum BattleStatId
	{
		AttackRange,
		AttackStrength,
		DefenseStrength,
		Health,
		Speed,
		Attack,
		DamagePerTurn,
		DamageReductionPerTurn,
		DefenceStrength,
		Defense,
		DefenseStrenth,
		HealthPoints,
		LifePoint,
		MapSpeed,
		Power,
		Range,
		RecoveryPerHour,
	}
}
