/*
 * Wraps the latest UserRealmInfo snapshot for a user. Sync replaces the whole snapshot and returns
 * true. The level queries read arrays indexed by the numeric value of an enum, and yield 0 when
 * the array is missing or too short. Buffs are looked up by type, and the first match wins.
 */
using System;

namespace Garrolor.Game
{
	public sealed class UserRealm : IUserRealmInfo
	{
		/// <summary>
		/// Starts as an empty object, so every getter works before the first Sync.
		/// </summary>
		private UserRealmInfo _data = new UserRealmInfo();

		public TileId CapitalPosition { get { return _data.Capital; } }
		public int CapitalDistance { get { return 0; } }
		public int Rating { get { return _data.Rating; } }
		public int Rank { get { return _data.Rank; } }
		public string EnemyPlayerName { get { return _data.EnemyPlayerName; } }
		/// <summary>
		/// Never returns null: a missing array becomes an empty one.
		/// </summary>
		public NeutralCapitalInfo[] NeutralCapitals { get { return _data.NeutralCapitals ?? new NeutralCapitalInfo[0]; } }

		public bool IsUnderShieldProtection
		{
			get
			{
				RealmBuffInfo buff;
				// Either kind of shield buff counts as protection.
				return TryGetBuff(RealmBuffId.Shield, out buff) || TryGetBuff(RealmBuffId.RealmShield, out buff);
			}
		}

		public int GetWallsLevel(ITileBuilding realmCapital)
		{
			return GetRealmUpgradeLevel(RealmUpgradeId.Walls, realmCapital);
		}

		public int GetUnitTypeLevel(UnitTypeId unitType)
		{
			// The result is at least 1, so a unit type with no entry reads as level 1.
			return Math.Max(1, GetLevel(_data.UnitLevels, (int)unitType));
		}

		public int GetMinBuildingConstructionLevel(TileBuildingId buildingType)
		{
			return GetLevel(_data.BuildingLevels, (int)buildingType);
		}

		public bool TryGetBuff(RealmBuffId buffId, out RealmBuffInfo buffInfo)
		{
			if (_data.Buffs != null)
			{
				foreach (var buff in _data.Buffs)
				{
					if (buff.Type == buffId)
					{
						buffInfo = buff;
						return true;
					}
				}
			}
			// When no buff matches, the out value is the default struct and the method returns
			// false.
			buffInfo = default(RealmBuffInfo);
			return false;
		}

		public int GetRealmUpgradeLevel(RealmUpgradeId upgradeId, ITileBuilding realmCapital = null)
		{
			return GetLevel(_data.Upgrades, (int)upgradeId);
		}

		public bool Sync(UserRealmInfo data, long timestamp)
		{
			// The snapshot is kept whole, not merged with the previous one.
			_data = data;
			return true;
		}

		private static int GetLevel(int[] levels, int index)
		{
			// For example, with levels {2, 5}, index 1 gives 5 and index 3 gives 0.
			return levels != null && index < levels.Length ? levels[index] : 0;
		}
	}
}
