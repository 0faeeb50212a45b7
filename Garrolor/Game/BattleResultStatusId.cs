namespace Garrolor.Game
{
	/// <summary>
	/// Aliases share values, so they compare equal, and ToString may return either name.
	/// </summary>
	public enum BattleResultStatusId
	{
		Unknown,
		AttackerWon,
		DefenderWon,
		// other versions' names of the same results
		AttackerWins = AttackerWon,
		VictoryAttacker = AttackerWon,
		DefenderWins = DefenderWon,
	}
}
