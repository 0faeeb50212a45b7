namespace Garrolor.Game
{
	public enum BattleResultStatusId
	{
		Unknown,
		AttackerWins,
		AttackerWon,
		DefenderWins,
		DefenderWon,
		VictoryAttacker,
	}
}
