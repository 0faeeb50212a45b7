/*
 * Converts between 2D tile coordinates and Unity 3D vectors by mapping tile x to world x and tile
 * y to world z, with world y supplied separately. The tile-position methods ask TileInfo or
 * TileMap for planar coordinates, then lift them to one of two fixed heights: the tile surface or
 * the basement.
 */
using UnityEngine;
using PrineFen.Foundation;

namespace Garrolor.Game
{
	public static class UnityTileHelpers
	{
		#region PUBLIC VARS
		/// <summary>
		/// Tile height used by CalcTilePosition3d; both CalcTileBasementPosition3d overloads use
		/// DefaultTileBasementY instead.
		/// </summary>
		public const float DefaultTileY = -1.8f;
		public const float DefaultTileBasementY = 0.2f;
		#endregion
		#region PUBLIC METHODS
		public static Vector3 Tile2UnityPosition(Vector2 tileCoords, float unityY = 0)
		{
			return new Vector3(tileCoords.x, unityY, tileCoords.y);
		}

		public static Vector3 Tile2UnitySize(Vector2 tileSize, float unityHeight = 0)
		{
			return new Vector3(tileSize.x, unityHeight, tileSize.y);
		}

		/// <summary>
		/// Drops world y, so a round trip through Tile2UnityPosition and back keeps x and z but
		/// loses the height.
		/// </summary>
		public static Vector2 Unity2TilePosition(Vector3 unityPosition)
		{
			return new Vector2(unityPosition.x, unityPosition.z);
		}

		public static Vector2 Unity2TileSize(Vector3 unitySize)
		{
			return new Vector2(unitySize.x, unitySize.z);
		}

		public static Vector3 CalcTilePosition3d(TileInfo tile)
		{
			Vector2 point = default(Vector2);
			tile.CalcPosition(ref point.x, ref point.y);
			return Tile2UnityPosition(point, UnityTileHelpers.DefaultTileY);
		}

		public static Vector3 CalcTileBasementPosition3d(TileInfo tile)
		{
			Vector2 point = default(Vector2);
			tile.CalcPosition(ref point.x, ref point.y);
			return Tile2UnityPosition(point, UnityTileHelpers.DefaultTileBasementY);
		}

		public static Vector3 CalcTileBasementPosition3d(TileMap map, TileId tilePosition)
		{
			Vector2 point = default(Vector2);
			map.CalcTilePosition(tilePosition, out point.x, out point.y);
			return Tile2UnityPosition(point, UnityTileHelpers.DefaultTileBasementY);
		}
		#endregion
	} // of class UnityTileHelpers
} // of namespace Garrolor.Game
