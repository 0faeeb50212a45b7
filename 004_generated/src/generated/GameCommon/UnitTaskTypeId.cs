namespace Garrolor.Game
{
	public enum UnitTaskTypeId
	{
		Idle,
		Move,
		Merge,
		CaptureTile,
		Attack,
	}
}
