using System;

namespace Garrolor.Game
{
	public sealed class RealmStatistics
	{
		private readonly GameInfo _gameInfo;
		private RealmStatisticsData _data = new RealmStatisticsData { Limits = new RealmLimits() };

		public ResourceArray Resources { get { return _data.Resources; } }
		public RealmLimits Limits { get { return _data.Limits; } }
		public TileBuildingStorageInfo[] Storage { get { return _data.Storage ?? new TileBuildingStorageInfo[0]; } }
		public int TotalBuilders { get { return _data.Limits.BuilderLimits.MaxValue; } }
		public int AvailableBuilders { get { return Math.Max(0, TotalBuilders - _data.Limits.BuilderLimits.Value); } }

		// The number of the player's tiles.
		public int RealmSize
		{
			get
			{
				int size = 0;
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

		public void Sync(RealmStatisticsData data)
		{
			if (data != null)
			{
				_data = data;
				_data.Limits = _data.Limits ?? new RealmLimits();
				Synced?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
