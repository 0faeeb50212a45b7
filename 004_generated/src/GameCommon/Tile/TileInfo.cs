namespace Garrolor.Game
{
	public sealed class TileInfo : RemoteObject
	{
		private readonly TileMap _map;

		private TileId _position;
		public TileId Position { get { return _position; } }

		private TileInfoData _data;
		private TileTypeId _type;
		public TileTypeId Type { get { return _type; } }
		public TileDecorationTypeId DecorationType { get { return _data != null ? _data.Decoration : TileDecorationTypeId.None; } }
		public int UserId { get { return _data != null ? _data.UserId : 0; } }
		public int Seed { get { return _data != null ? _data.Seed : 0; } }
		public int RoadsLevel { get { return _data != null ? _data.RoadLevel : 0; } }
		public bool HasRoads { get { return RoadsLevel > 0; } }
		public bool IsCapital { get { return _data != null && _data.IsCapital; } }
		public TileRidgeId RidgeId { get { return _data != null ? (TileRidgeId)_data.RidgeId : TileRidgeId.Nothing; } }
		public TileId RidgePivot { get { return _data != null ? _data.RidgePivot : _position; } }
		public int ParentTileId { get { return _data != null ? _data.ParentTileId : 0; } }

		public ITileBuilding Building { get { return _map.Buildings.GetBuilding(_position); } }
		public bool HasBuilding { get { return Building != null; } }
		public TileBuildingId BuildingType { get { var building = Building; return building != null ? building.Type : TileBuildingId.None; } }
		public IBonusChest BonusChest { get { return _map.BonusChests.GetBonusChest(Id); } }

		public bool IsNetural { get { return UserId == 0; } }
		public bool IsPassable { get { return _type != TileTypeId.Water && _type != TileTypeId.Unreachable && _type != TileTypeId.Undefined; } }

		// A tile the map knows only by position, not yet sent by the server.
		internal TileInfo(TileMap map, TileId position, TileTypeId type)
		{
			_map = map;
			_position = position;
			_type = type;
		}

		internal TileInfo(TileMap map, TileInfoData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
			SyncTile(data);
		}

		public TileInfo GetNeighbor(int side)
		{
			return _map.GetValue(_position.GetNeighborId(side));
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			SyncTile(data as TileInfoData);
		}

		private void SyncTile(TileInfoData data)
		{
			_data = data;
			_position = data.Position;
			_type = data.Type;
		}
	}
}
