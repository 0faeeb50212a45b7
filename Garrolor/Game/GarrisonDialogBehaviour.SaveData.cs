using System.Collections.Generic;

namespace Garrolor.Game
{
	public partial class GarrisonDialogBehaviour
	{
		// One side of the dialog as the garrison request takes it: its heroes by type and its units.
		private static void GetSaveData(SortedDictionary<CombatUnitId, int> units, out int[] heroes, out UnitArray unitArray)
		{
			var heroList = new List<int>();
			var pairs = new List<UnitTypeCountPair>();
			foreach (var unit in units)
			{
				if (unit.Key.IsHero)
				{
					// For heroes the dictionary value holds the hero's id, not a count; only the
					// hero type is saved. Undefined keys are skipped.
					heroList.Add((int)unit.Key.HeroTypeId);
				}
				else if (!unit.Key.IsUndefined)
				{
					pairs.Add(new UnitTypeCountPair(unit.Key.UnitTypeId, unit.Value));
				}
			}
			heroes = heroList.ToArray();
			unitArray = new UnitArray(pairs.ToArray());
		}
	}
}
