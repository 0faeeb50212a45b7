/*
 * Static lookup table of per-unit battle stats, built once in the static constructor and read
 * through two overloads keyed by UnitTypeId or HeroTypeId. Ordinary units sit at their enum value
 * and heroes at 100 plus their enum value, so both kinds share one array. Each entry is a struct,
 * so callers get a copy of the stats rather than a reference into the table.
 */
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
	public static class UnitCharacteristics
	{
		/// <summary>
		/// Start of the hero block. This layout holds only while every UnitTypeId value is below
		/// 100; otherwise a unit slot would overlap a hero slot.
		/// </summary>
		private const int _heroIndexOffset = 100;

		// Put all characteristics in one array, units first followed by heroes:
		// 1. To decrease the number of arrays.
		// 2. To decrease the number of memory allocations.
		// 3. To decrease the number of lookups.
		private static UnitBattleCharacteristics[] _unitBattleCharacteristics;

		static UnitCharacteristics()
		{
			// The size is 100 plus the HeroTypeId length; for example, six hero values give 106
			// slots. Slots not assigned below keep the zero-initialised default struct.
			_unitBattleCharacteristics = new UnitBattleCharacteristics[_heroIndexOffset + PrineFen.Foundation.Utility.GetEnumLength(typeof(HeroTypeId))];

			// DamageToConstructionsBonus can be negative, as here, as well as positive (knights 3)
			// or fractional (archers 0.8).
			var swords = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 10,
				MaxHealth = 300,
				RunSpeed = 0.075f,
				WalkSpeed = 0.075f,
				RotationSpeed = 120,
				MinAttackradius = 0,
				MaxAttackRadius = 0.075f,
				DamageToConstructionsBonus = -8
			};

			var knights = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 5,
				MaxHealth = 100,
				RunSpeed = 0.12f,
				WalkSpeed = 0.075f,
				RotationSpeed = 180,
				MinAttackradius = 0,
				MaxAttackRadius = 0.55f,
				DamageToConstructionsBonus = 3
			};

			var archers = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 6,
				MaxHealth = 70,
				RunSpeed = 0.15f,
				WalkSpeed = 0.075f,
				RotationSpeed = 180,
				MinAttackradius = 0,
				MaxAttackRadius = 0.7f,
				DamageToConstructionsBonus = 0.8f
			};

			var builders = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 40,
				MaxHealth = 20,
				RunSpeed = 0.18f,
				WalkSpeed = 0.075f,
				RotationSpeed = 220,
				MinAttackradius = 0,
				MaxAttackRadius = 0.06f,
				DamageToConstructionsBonus = -39
			};

			var longsword = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 20,
				MaxHealth = 150,
				RunSpeed = 0.25f,
				WalkSpeed = 0.05f,
				RotationSpeed = 90,
				MinAttackradius = 0,
				MaxAttackRadius = 0.06f,
				DamageToConstructionsBonus = -15
			};


			// The hero entries differ only in MaxHealth, 2000 for the first two and 1000 for the
			// rest; every other field matches the swords entry.
			var heroAiden = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 10,
				MaxHealth = 2000,
				RunSpeed = 0.075f,
				WalkSpeed = 0.075f,
				RotationSpeed = 120,
				MinAttackradius = 0,
				MaxAttackRadius = 0.075f,
				DamageToConstructionsBonus = -8
			};

			var heroChangshou = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 10,
				MaxHealth = 2000,
				RunSpeed = 0.075f,
				WalkSpeed = 0.075f,
				RotationSpeed = 120,
				MinAttackradius = 0,
				MaxAttackRadius = 0.075f,
				DamageToConstructionsBonus = -8
			};

			var heroEmma = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 10,
				MaxHealth = 1000,
				RunSpeed = 0.075f,
				WalkSpeed = 0.075f,
				RotationSpeed = 120,
				MinAttackradius = 0,
				MaxAttackRadius = 0.075f,
				DamageToConstructionsBonus = -8
			};

			var heroIvar = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 10,
				MaxHealth = 1000,
				RunSpeed = 0.075f,
				WalkSpeed = 0.075f,
				RotationSpeed = 120,
				MinAttackradius = 0,
				MaxAttackRadius = 0.075f,
				DamageToConstructionsBonus = -8
			};

			var heroLilian = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 10,
				MaxHealth = 1000,
				RunSpeed = 0.075f,
				WalkSpeed = 0.075f,
				RotationSpeed = 120,
				MinAttackradius = 0,
				MaxAttackRadius = 0.075f,
				DamageToConstructionsBonus = -8
			};

			var heroSandor = new UnitBattleCharacteristics()
			{
				DamagePerSecond = 10,
				MaxHealth = 1000,
				RunSpeed = 0.075f,
				WalkSpeed = 0.075f,
				RotationSpeed = 120,
				MinAttackradius = 0,
				MaxAttackRadius = 0.075f,
				DamageToConstructionsBonus = -8
			};

			// Units go in at their raw enum value, with no offset.
			_unitBattleCharacteristics[(int)UnitTypeId.Knights] = knights;
			_unitBattleCharacteristics[(int)UnitTypeId.Swords] = swords;
			_unitBattleCharacteristics[(int)UnitTypeId.Builders] = builders;
			_unitBattleCharacteristics[(int)UnitTypeId.Archers] = archers;
			_unitBattleCharacteristics[(int)UnitTypeId.Longsword] = longsword;

			// Heroes go in past the offset; for example, a HeroTypeId of 2 lands in slot 102.
			_unitBattleCharacteristics[_heroIndexOffset + (int)HeroTypeId.Hiden] = heroAiden;
			_unitBattleCharacteristics[_heroIndexOffset + (int)HeroTypeId.Changshou] = heroChangshou;
			_unitBattleCharacteristics[_heroIndexOffset + (int)HeroTypeId.Emma] = heroEmma;
			_unitBattleCharacteristics[_heroIndexOffset + (int)HeroTypeId.Iwar] = heroIvar;
			_unitBattleCharacteristics[_heroIndexOffset + (int)HeroTypeId.Lilian] = heroLilian;
			_unitBattleCharacteristics[_heroIndexOffset + (int)HeroTypeId.Szandor] = heroSandor;
		}

		public static UnitBattleCharacteristics GetBattleCharacteristicsForUnit(UnitTypeId unitType)
		{
			// There is no range check. An enum value at or beyond the array length throws
			// IndexOutOfRangeException, and a valid but unassigned slot returns all-zero stats.
			return _unitBattleCharacteristics[(int)unitType];
		}

		public static UnitBattleCharacteristics GetBattleCharacteristicsForUnit(HeroTypeId heroTypeId)
		{
			// Adds the same offset used when filling the table, so this overload and the
			// constructor must change together.
			return _unitBattleCharacteristics[_heroIndexOffset + (int)heroTypeId];
		}

		/// <summary>
		/// Stats record passed by value. Its fields are public and mutable, but changes made to a
		/// returned copy do not reach the table.
		/// </summary>
		public struct UnitBattleCharacteristics
		{
			/// <summary>
			/// If target is to close, unit can not hit.
			/// </summary>
			public float MinAttackradius;

			/// <summary>
			/// If target is far unit can not reach.
			/// </summary>
			public float MaxAttackRadius;
			public float DamagePerSecond;
			public float DamageToConstructionsBonus;
			public float MaxHealth;

			/// <summary> Units are in two ranges: for run and for walk. </summary>
			public float RunSpeed;

			/// <summary> Units are in two ranges: for run and for walk. </summary>
			public float WalkSpeed;

			/// <summary> Rotation speed. </summary>
			/// <value> Degrees per second. </value>
			public float RotationSpeed;
		} // UnitBattleCharacteristics
	} // class UnitCharacteristics
}
