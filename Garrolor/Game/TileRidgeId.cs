/*
 * Nothing, the only member, is 0 and so the default.
 */
namespace Garrolor.Game
{
	public enum TileRidgeId
	{
		Nothing,
	}
}
