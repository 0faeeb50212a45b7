namespace Garrolor.Game
{
	public enum UnitTypeId
	{
		Undefined,
		Warrior,
		Archer,
		Wizard,
		Spy,
		Cavalry,
		Bandit,
	}
}
