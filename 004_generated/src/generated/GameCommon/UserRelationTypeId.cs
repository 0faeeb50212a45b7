namespace Garrolor.Game
{
	public enum UserRelationTypeId
	{
		Undefined,
		Player,
		Ally,
		Enemy,
		Neutral,
		Allies,
		Area,
		ENEMY,
		Friend,
		Friends,
		None,
		NotSet,
		Other,
		Peace,
		Self,
		War,
	}
}
