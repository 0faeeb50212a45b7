namespace Garrolor.Game
{
	public enum UserRelationTypeId
	{
		Undefined,
		Player,
		Ally,
		Enemy,
		Neutral,
	}
}
