namespace Garrolor.Game
{
	public static class TileHelpers
	{
		public static int GetTileDistance(TileId a, TileId b)
		{
			return a.GetDistance(b);
		}

		public static TileId GetTileNeighborId(TileId tile, int side)
		{
			return tile.GetNeighborId(side);
		}
	}
}
