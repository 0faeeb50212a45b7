/*
 * Building states; Default is 0 and Busy is 1.
 */
namespace Garrolor.Game
{
	public enum TileBuildingStateId
	{
		Default,
		Busy
	}
}
