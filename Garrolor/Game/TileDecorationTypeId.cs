/*
 * Tile decorations; None is 0, so unassigned fields read None.
 */
namespace Garrolor.Game
{
	public enum TileDecorationTypeId
	{
		None,
		Ruins
	}
}
