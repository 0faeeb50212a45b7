namespace Garrolor.Game
{
	public enum UnitTaskTypeId
	{
		Idle,
		Move,
		Merge,
		CaptureTile,
		Attack,
		Battle,
		Capture,
		DirectMoving,
		Goto,
		Marge,
		Movement,
		None,
		PathMoving,
		Route,
	}
}
