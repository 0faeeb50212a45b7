using System;
using System.Collections.Generic;

namespace Garrolor.Game
{
	public sealed class RealmStatistics
	{
		private readonly GameInfo _gameInfo;
		/// <summary>
		/// Starts with empty limits, so getters that read Limits work before the first Sync.
		/// LimitedValue fields default to 0.
		/// </summary>
		private RealmStatisticsData _data = new RealmStatisticsData { Limits = new RealmLimits() };

		public ResourceArray Resources { get { return _data.Resources; } }
		public RealmLimits Limits { get { return _data.Limits; } }
		/// <summary>
		/// A null storage reads as a new empty array on each call.
		/// </summary>
		public TileBuildingStorageInfo[] Storage { get { return _data.Storage ?? new TileBuildingStorageInfo[0]; } }
		public int TotalBuilders { get { return _data.Limits.BuilderLimits.MaxValue; } }
		/// <summary>
		/// Clamped at 0. Example: 3 builders in total with 4 counted busy gives 0, not -1.
		/// </summary>
		public int AvailableBuilders { get { return Math.Max(0, TotalBuilders - _data.Limits.BuilderLimits.Value); } }

		// The room the units take and the most they may take.
		public int Count { get { return _data.Limits.UnitLimits.Value; } }
		public int Limit { get { return _data.Limits.UnitLimits.MaxValue; } }

		// The storage room of the realm and how much of it is filled.
		public int TotalStorageCapacity { get { return _data.Limits.StorageLimits.MaxValue; } }
		public int StorageFilling { get { return _data.Limits.StorageLimits.Value; } }

		// The map signs the player may write and has written.
		public int MaxMapSigns { get { return _data.Limits.MapSignLimits.MaxValue; } }
		public int MapSignsSended { get { return _data.Limits.MapSignLimits.Value; } }

		// The number of the player's tiles.
		public int RealmSize
		{
			get
			{
				int size = 0;
				// Walks the whole map on every read, so the cost grows with the map size.
				foreach (var tile in _gameInfo.Map)
				{
					if (tile.UserId == _gameInfo.Player.Id)
					{
						++size;
					}
				}
				return size;
			}
		}

		public event EventHandler Synced;

		internal RealmStatistics(GameInfo gameInfo)
		{
			_gameInfo = gameInfo;
		}

		// The resources waiting in the storage of the building at the position.
		public ResourceArray GetStorage(TileId position)
		{
			foreach (var storage in Storage)
			{
				if (storage.Position == position)
				{
					return storage.Resources;
				}
			}
			// A position with no storage gives an empty ResourceArray.
			return new ResourceArray();
		}

		// True when some of the resources fit in the realm's free storage room.
		public bool CanCollectResources(ResourceArray resources)
		{
			// The free room is capacity minus filling. Example: 1000 - 800 = 200.
			var collected = resources.CalculateResourcesExcess(TotalStorageCapacity - StorageFilling);
			for (int i = 0; i < collected.Count; ++i)
			{
				if (collected[i].Value > 0)
				{
					return true;
				}
			}
			return false;
		}

		public TileId[] GetAllStoragesPositions()
		{
			var positions = new List<TileId>();
			foreach (var storage in Storage)
			{
				if (!storage.Resources.IsEmpty)
				{
					positions.Add(storage.Position);
				}
			}
			return positions.ToArray();
		}

		// Moves what fits in the realm's free storage room from the building's storage to the realm's resources,
		// before the server confirms it; what does not fit stays in the building.
		public void CollectResources(TileId position)
		{
			var storage = Storage;
			for (int i = 0; i < storage.Length; ++i)
			{
				if (storage[i].Position == position && !storage[i].Resources.IsEmpty)
				{
					var collected = storage[i].Resources.CalculateResourcesExcess(TotalStorageCapacity - StorageFilling);
					// When set, Storage returns _data.Storage itself, so this write lands in
					// _data.
					storage[i].Resources = storage[i].Resources + collected * -1;
					_data.Resources = _data.Resources + collected;
					// StorageLimits is a struct: copy it, change the copy and write it back.
					// Changing .Value in place would not compile.
					var limits = _data.Limits.StorageLimits;
					limits.Value += collected.SumOfStorageResources;
					_data.Limits.StorageLimits = limits;
					Synced?.Invoke(this, EventArgs.Empty);
					// Only the first matching storage is collected.
					return;
				}
			}
		}

		public void Sync(RealmStatisticsData data)
		{
			// Null is ignored: the old data stays and Synced is not raised.
			if (data != null)
			{
				_data = data;
				// Server data without limits gets empty ones, keeping the getters above from
				// failing.
				_data.Limits = _data.Limits ?? new RealmLimits();
				Synced?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
