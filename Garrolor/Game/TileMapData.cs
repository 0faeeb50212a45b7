/*
 * A container for a tile-map snapshot, marked as the remote data for TileMap. Tiles and buildings
 * are keyed by their Id, while map signs and bonus chests are kept as plain lists.
 */
using PrineFen.Foundation;
using System.Collections.Generic;

namespace Garrolor.Game
{
	[Remote(typeof(TileMap))]
	public sealed class TileMapData
	{
		public Dictionary<int, TileInfoData> Tiles { get; } = new Dictionary<int, TileInfoData>(512);
		public Dictionary<int, TileBuildingInfoData> Buildings { get; } = new Dictionary<int, TileBuildingInfoData>(512);
		public List<MapSignData> MapSigns { get; } = new List<MapSignData>(64);
		public List<BonusChestData> BonusChests { get; } = new List<BonusChestData>(64);

		/// <summary>
		/// Skips records whose Id is 0; a repeated nonzero Id throws ArgumentException from
		/// Dictionary.Add, and the same holds for AddBuilding.
		/// </summary>
		public void AddTile(TileInfoData data)
		{
			if (data.Id != 0)
			{
				Tiles.Add(data.Id, data);
			}
		}

		public void AddBuilding(TileBuildingInfoData data)
		{
			if (data.Id != 0)
			{
				Buildings.Add(data.Id, data);
			}
		}

		/// <summary>
		/// Appends without any check, so duplicates are kept.
		/// </summary>
		public void Add(MapSignData data)
		{
			MapSigns.Add(data);
		}

		public void Add(BonusChestData data)
		{
			BonusChests.Add(data);
		}
	}
}
