/*
 * World win conditions; Power is 0 and so the default.
 */
namespace Garrolor.Game
{
	public enum WorldWinConditionId
	{
		Power,
		ControlPoints,
		Resources,
		Tiles,
	}
}
