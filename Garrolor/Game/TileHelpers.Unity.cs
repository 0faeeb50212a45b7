/*
 * A Unity overload that writes a tile's offset from the pivot straight into the fields of a
 * Vector2.
 */
using UnityEngine;

namespace Garrolor.Game
{
	public static partial class TileHelpers
	{
		public static void GetTilePosition2d(TileId tile, TileId pivot, out Vector2 position)
		{
			GetTilePosition2d(tile, pivot, out position.x, out position.y);
		}
	}
}
