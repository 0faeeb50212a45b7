using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrolor.Game
{
	public sealed class TileMap : TileInfoCollection
	{
		private readonly GameInfo _gameInfo;

		public TileBuildingCollection Buildings { get; }
		public MapSignCollection MapSigns { get; }
		public BonusChestCollection BonusChests { get; }

		public IUserInfo Player { get { return _gameInfo.Player; } }
		public TileId CapitalTileId { get { return Player.Realm.CapitalPosition; } }
		public TileInfo CapitalTile { get { return GetValue(CapitalTileId); } }

		internal TileMap(GameInfo gameInfo, TileIdRect maxRect)
			: base(maxRect)
		{
			_gameInfo = gameInfo;
			Buildings = new TileBuildingCollection(this);
			MapSigns = new MapSignCollection(this);
			BonusChests = new BonusChestCollection(this);
		}

		// Tiles and buildings first, then what stands on them; buildings, signs and chests in the view rect are replaced.
		public void Sync(TileMapData data, TileIdRect viewRect, long timestamp)
		{
			AddOrUpdate(data.Tiles.Values.ToArray(), timestamp);
			Buildings.Sync(data.Buildings.Values, timestamp, building => viewRect.Contains(building.Position));
			MapSigns.Sync(data.MapSigns, timestamp, sign => viewRect.Contains(sign.Position));
			BonusChests.Sync(data.BonusChests, timestamp, chest => viewRect.Contains(chest.Position));
		}

		// The position of a tile given by its remote id.
		public TileId GetPosition(int tileId)
		{
			var tile = GetValue(tileId);
			return tile != null ? tile.Position : TileId.Invalid;
		}

		public TileInfo GetNeighbor(TileId position, int side)
		{
			return GetValue(position.GetNeighborId(side));
		}

		// The tile that positions on the map are measured from: the middle of the map.
		public TileId PivotTileId
		{
			// Integer division rounds toward zero. Min (0,0) and Max (9,5) give pivot (4,2). Min
			// -3 and Max 0 give -1.
			get { return new TileId((MaxRect.Min.X + MaxRect.Max.X) / 2, (MaxRect.Min.Y + MaxRect.Max.Y) / 2); }
		}

		// The map that groups move over: this one.
		public TileMap MovementMap { get { return this; } }

		public int RealmSize { get { return _gameInfo.RealmStats.RealmSize; } }

		public void CalcTilePosition(TileId position, out float x, out float y)
		{
			TileHelpers.GetTilePosition2d(position, PivotTileId, out x, out y);
		}

		public TileId CalcTileId(float x, float y)
		{
			return TileHelpers.GetTileId(x, y, PivotTileId);
		}

		// A realm's border runs between an owned tile and land of another owner.
		public bool IsBorderTiles(TileInfo tile, TileInfo neighbor)
		{
			// An unowned tile (UserId 0) is never on a border. The neighbor may be unowned, but
			// not water or unreachable.
			return tile != null && neighbor != null && tile.UserId != 0 && tile.UserId != neighbor.UserId
				&& neighbor.Type.IsNotWaterAndUnreachableTile();
		}

		public int CalcTileDistance(TileId a, TileId b)
		{
			return a.GetDistance(b);
		}

		public List<TileInfo> GetNeighborTiles(TileId position, Predicate<TileInfo> match)
		{
			var tiles = new List<TileInfo>(6);
			// Tiles have six sides. A null match takes every neighbor, and sides with no tile are
			// skipped.
			for (int side = 0; side < 6; ++side)
			{
				var tile = GetValue(position.GetNeighborId(side));
				if (tile != null && (match == null || match(tile)))
				{
					tiles.Add(tile);
				}
			}
			return tiles;
		}

		protected override void Dispose(bool disposing)
		{
			// The child collections are disposed before the tiles themselves.
			Buildings.Dispose();
			MapSigns.Dispose();
			BonusChests.Dispose();
			base.Dispose(disposing);
		}
	}
}
