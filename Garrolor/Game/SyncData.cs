namespace Garrolor.Game
{
	// One flat server object: the view rect plus the tiles, units and tasks in it.
	public sealed class SyncData
	{
		/// <summary>
		/// Left unset, this stays TileIdRect.Empty, which holds no tiles.
		/// </summary>
		public TileIdRect ViewRect { get; set; }
		public TileMapData TileData { get; set; }
		public UnitManagerData UnitData { get; set; }
		public TaskManagerData TaskData { get; set; }
	}
}
