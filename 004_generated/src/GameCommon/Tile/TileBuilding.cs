using System.Collections.Generic;

namespace Garrolor.Game
{
	public interface ITileBuilding : IRemoteObjectInstance
	{
		TileBuildingId Type { get; }
		int Level { get; }
		int UserId { get; }
		TileId Position { get; }
		TileInfo Tile { get; }
		TileBuildingStateId State { get; }
		int IncomeSchemaIndex { get; set; }
	}

	public interface ITileBuildingCollection : IRemoteObjectEvents<ITileBuilding>, IEnumerable<ITileBuilding>
	{
		ITileBuilding GetBuilding(TileId position);
		ITileBuilding[] GetBuildings(TileBuildingId type, int userId);
	}

	public sealed class TileBuilding : RemoteObject, ITileBuilding
	{
		private readonly TileMap _map;
		private TileBuildingInfoData _data;

		public TileBuildingId Type { get { return _data.Type; } }
		public int Level { get { return _data.Level; } }
		public TileBuildingStateId State { get { return _data.State; } }
		public int IncomeSchemaIndex { get; set; }
		public TileInfo Tile { get { return _map.GetValue(_data.TileId); } }
		public TileId Position { get { return _map.GetPosition(_data.TileId); } }
		public int UserId { get { var tile = Tile; return tile != null ? tile.UserId : 0; } }

		internal TileBuilding(TileMap map, TileBuildingInfoData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
			SyncBuilding(data);
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			SyncBuilding(data as TileBuildingInfoData);
		}

		private void SyncBuilding(TileBuildingInfoData data)
		{
			_data = data;
			IncomeSchemaIndex = data.IncomeSchemaIndex;
		}
	}

	public sealed class TileBuildingCollection : RemoteObjectCollection<ITileBuilding, TileBuildingInfoData>, ITileBuildingCollection
	{
		private readonly TileMap _map;

		internal TileBuildingCollection(TileMap map)
			: base(512)
		{
			_map = map;
		}

		public ITileBuilding GetBuilding(TileId position)
		{
			foreach (var building in this)
			{
				if (building.Position == position)
				{
					return building;
				}
			}
			return null;
		}

		public ITileBuilding[] GetBuildings(TileBuildingId type, int userId)
		{
			var buildings = new List<ITileBuilding>();
			foreach (var building in this)
			{
				if (building.Type == type && building.UserId == userId)
				{
					buildings.Add(building);
				}
			}
			return buildings.ToArray();
		}

		protected override ITileBuilding CreateObject(TileBuildingInfoData data, long timestamp)
		{
			return new TileBuilding(_map, data, timestamp);
		}
	}
}
