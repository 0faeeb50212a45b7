namespace Garrolor.Game
{
	public enum UnitStatusId
	{
		Idle,
		InGarrison,
		Free,
		ReadyToMove,
		Stopped,
		// other versions' names of the same states
		Garrisoned = InGarrison,
	}
}
