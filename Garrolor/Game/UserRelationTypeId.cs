namespace Garrolor.Game
{
	/// <summary>
	/// Only the first seven members have their own values. Every later name is an alias that
	/// compares equal to its target.
	/// </summary>
	public enum UserRelationTypeId
	{
		Undefined,
		Player,
		Ally,
		Enemy,
		Neutral,
		Area,
		Other,
		// other versions' names of the same relations
		None = Undefined,
		NotSet = Undefined,
		Self = Player,
		Allies = Ally,
		Friend = Ally,
		Friends = Ally,
		ENEMY = Enemy,
		War = Enemy,
		Peace = Neutral,
	}
}
