/*
 * Plain property bags: TileInfoData holds one tile's remote state, including owner, level, road
 * level and ridge data, and TileRoadsState pairs such a tile with the data of its road
 * construction task.
 */
namespace Garrolor.Game
{
	public sealed class TileInfoData : RemoteObjectData
	{
		public TileId Position { get; set; }
		public TileTypeId Type { get; set; }
		public TileDecorationTypeId Decoration { get; set; }
		public int UserId { get; set; }
		public int Seed { get; set; }
		public int Level { get; set; }
		public int RoadLevel { get; set; }
		public bool IsCapital { get; set; }
		public int RidgeId { get; set; }
		public TileId RidgePivot { get; set; }
		public int ParentTileId { get; set; }
	}

	public sealed class TileRoadsState
	{
		public TileInfoData Tile { get; set; }
		public TileRoadsConstructionData Task { get; set; }
	}
}
