namespace Garrolor.Game
{
	public enum UnitStatusId
	{
		Idle,
		InGarrison,
		Free,
		Garrisoned,
		ReadyToMove,
		Stopped,
	}
}
