/*
 * User groups; the default is Undefined (0), while None is 6.
 */
namespace Garrolor.Game
{
	public enum UserGroupId
	{
		Undefined,
		Allies,
		Enemies,
		All,
		Allys,
		Everyone,
		None,
		Self,
	}
}
