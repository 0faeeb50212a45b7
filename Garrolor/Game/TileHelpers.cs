using System;

namespace Garrolor.Game
{
	// Hex geometry of the map. A tile is a pointy-top hex of radius 1 (√3 wide, 2 high); rows are 1.5 apart and
	// odd rows are shifted half a tile to the right. Positions are relative to a pivot tile, x to the east and
	// y to the north (rows count southwards), so neighbour side s lies at 60·s degrees from the x axis.
	public static partial class TileHelpers
	{
		/// <summary>
		/// √3 is the width of a radius-1 hex. Rows overlap, which is why they are 1.5 apart rather
		/// than 2.
		/// </summary>
		public const float TileWidth = 1.7320508f;
		public const float RowHeight = 1.5f;

		public static int GetTileDistance(TileId a, TileId b)
		{
			return a.GetDistance(b);
		}

		public static TileId GetTileNeighborId(this TileId tile, int side)
		{
			return tile.GetNeighborId(side);
		}

		public static void GetTilePosition2d(TileId tile, TileId pivot, out float x, out float y)
		{
			// With the odd-row shift, tile (0,1) seen from pivot (0,0) lies at x 0.866, y -1.5.
			x = (tile.X - pivot.X) * TileWidth + ((tile.Y & 1) - (pivot.Y & 1)) * TileWidth * 0.5f;
			y = -(tile.Y - pivot.Y) * RowHeight;
		}

		// The tile whose hex holds the point, relative to the pivot.
		public static TileId GetTileId(float x, float y, TileId pivot)
		{
			float px = x + pivot.X * TileWidth + (pivot.Y & 1) * TileWidth * 0.5f;
			float py = y - pivot.Y * RowHeight;
			// Near the hex points the rounded row can be one off. The rows above and below are
			// therefore tried too, and the nearest centre wins, which is the hex holding the
			// point.
			int row = (int)Math.Round(-py / RowHeight);
			TileId best = TileId.Invalid;
			float bestDistance = float.MaxValue;
			for (int r = row - 1; r <= row + 1; ++r)
			{
				int column = (int)Math.Round((px - (r & 1) * TileWidth * 0.5f) / TileWidth);
				float dx = px - (column * TileWidth + (r & 1) * TileWidth * 0.5f);
				float dy = py + r * RowHeight;
				float distance = dx * dx + dy * dy;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = new TileId(column, r);
				}
			}
			return best;
		}

		// Vertex v of the tile's hex, between its sides v and v + 1, relative to the pivot.
		public static void GetTileVertexPosition(TileId tile, TileId pivot, byte vertexId, out float x, out float y)
		{
			GetTilePosition2d(tile, pivot, out x, out y);
			// Vertex 0 sits at 30 degrees, between sides 0 and 1. Ids above 5 wrap.
			double angle = (30 + 60 * (vertexId % 6)) * Math.PI / 180.0;
			x += (float)Math.Cos(angle);
			y += (float)Math.Sin(angle);
		}

		// The side of the tile that the neighbour lies on; -1 when they are not neighbours.
		public static int GetTileNeighborSideId(TileId tile, TileId neighbor)
		{
			// A tile is not its own neighbour, so equal tiles give -1.
			for (int side = 0; side < 6; ++side)
			{
				if (tile.GetNeighborId(side) == neighbor)
				{
					return side;
				}
			}
			return -1;
		}

		// The neighbour's side that faces back across this side.
		public static int GetTileNeighborSideId(this int side)
		{
			// Side 0 faces side 3. Expects a side from 0 to 5.
			return (side + 3) % 6;
		}

		public static bool IsNeighborTiles(TileId a, TileId b)
		{
			return GetTileNeighborSideId(a, b) >= 0;
		}

		// Land: neither water nor unreachable ground, nor a place off the map.
		public static bool IsNotWaterAndUnreachableTile(this TileTypeId type)
		{
			// Any type not listed here, including one added later, counts as land.
			switch (type)
			{
				case TileTypeId.Undefined:
				case TileTypeId.Unreachable:
				case TileTypeId.Water:
				case TileTypeId.Water0:
				case TileTypeId.Water1:
				case TileTypeId.Lake:
				case TileTypeId.Ocean:
				case TileTypeId.Void:
					return false;
				default:
					return true;
			}
		}
	}
}
