namespace Garrolor.Game
{
	public enum UnitStatusId
	{
		Idle,
		InGarrison
	}
}
