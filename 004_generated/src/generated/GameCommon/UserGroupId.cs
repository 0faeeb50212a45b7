namespace Garrolor.Game
{
	public enum UserGroupId
	{
		Undefined,
		Allies,
		Enemies,
		All,
	}
}
