/*
 * Holds one unit's combat stats as plain integers, filled in one step by Sync from an int array
 * indexed by BattleStatId and read either through named properties or through the indexer. Speed
 * is stored in a converted form rather than as the raw array value.
 */
namespace Garrolor.Game
{
	public class BattleStats
	{
		private int _attackRange;
		public int AttackRange { get { return _attackRange; } }

		private int _attackStrength;
		public int AttackStrength { get { return _attackStrength; } }

		private int _defenseStrength;
		public int DefenseStrength { get { return _defenseStrength; } }

		private int _health;
		public int Health { get { return _health; } }

		private int _speed;
		public int Speed { get { return _speed; } }

		/// <summary>
		/// Returns 0 for any BattleStatId outside the five handled cases.
		/// </summary>
		public int this[BattleStatId statId]
		{
			get
			{
				switch (statId)
				{
					case BattleStatId.AttackRange:
						return _attackRange;
					case BattleStatId.AttackStrength:
						return _attackStrength;
					case BattleStatId.DefenseStrength:
						return _defenseStrength;
					case BattleStatId.Health:
						return _health;
					case BattleStatId.Speed:
						return _speed;
					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// The array must be long enough for every BattleStatId index used here, or the lookup
		/// throws IndexOutOfRangeException.
		/// </summary>
		public void Sync(int[] stats)
		{
			_attackRange = stats[(int)BattleStatId.AttackRange];
			_attackStrength = stats[(int)BattleStatId.AttackStrength];
			_defenseStrength = stats[(int)BattleStatId.DefenseStrength];
			_health = stats[(int)BattleStatId.Health];
			// The raw value is inverted and doubled, e.g. raw 3 gives (10 - 3) * 2 = 14, raw 10
			// gives 0, and anything above 10 gives a negative result.
			_speed = (10 - stats[(int)BattleStatId.Speed]) * 2;
		}
	}
}
