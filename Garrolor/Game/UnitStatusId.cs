namespace Garrolor.Game
{
	public enum UnitStatusId
	{
		Idle,
		InGarrison,
		Free,
		ReadyToMove,
		// other versions' names of the same states
		Garrisoned = InGarrison,
		/// <summary>
		/// Garrisoned and Stopped share InGarrison's value, so ToString may return any of the three
		/// names.
		/// </summary>
		Stopped = InGarrison,
	}
}
