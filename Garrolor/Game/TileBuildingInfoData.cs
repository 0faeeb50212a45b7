/*
 * Plain data the server sends for buildings: the info record a TileBuilding keeps, a building
 * paired with its construction task, and two position-plus-resources structs with the same fields.
 */
namespace Garrolor.Game
{
	public sealed class TileBuildingInfoData : RemoteObjectData
	{
		/// <summary>
		/// An int tile id that TileBuilding resolves through the map, not a TileId position.
		/// </summary>
		public int TileId { get; set; }
		public TileBuildingId Type { get; set; }
		public int Level { get; set; }
		public TileBuildingStateId State { get; set; }
		/// <summary>
		/// Narrowed to a byte when a TileBuilding syncs it.
		/// </summary>
		public int IncomeSchemaIndex { get; set; }
	}

	public sealed class TileBuildingState
	{
		public TileBuildingInfoData Building { get; set; }
		public TileBuildingConstructionData Task { get; set; }
	}

	public struct TileBuildingStorageInfo
	{
		public TileId Position { get; set; }
		public ResourceArray Resources { get; set; }
	}

	public struct BuildingResources
	{
		public TileId Position { get; set; }
		public ResourceArray Resources { get; set; }
	}
}
