namespace Garrolor.Game
{
	public enum UnitTaskTypeId
	{
		Idle,
		Move,
		Merge,
		CaptureTile,
		Attack,
		// other versions' names of the same tasks
		None = Idle,
		/// <summary>
		/// Every alias equals its target, so Battle checks match Attack and a switch cannot list
		/// both.
		/// </summary>
		Route = Move,
		Movement = Move,
		Goto = Move,
		PathMoving = Move,
		DirectMoving = Move,
		Marge = Merge,
		Capture = CaptureTile,
		Battle = Attack,
	}
}
