/*
 * A container for unit snapshot data, with heroes and groups each keyed by Id.
 */
using System.Collections.Generic;

namespace Garrolor.Game
{
	public sealed class UnitManagerData
	{
		public Dictionary<int, HeroInfoData> Heroes { get; } = new Dictionary<int, HeroInfoData>(32);
		public Dictionary<int, UnitGroupData> Groups { get; } = new Dictionary<int, UnitGroupData>(32);

		/// <summary>
		/// Skips Id 0; a repeated nonzero Id throws ArgumentException, and the same holds for
		/// AddGroup.
		/// </summary>
		public void AddHero(HeroInfoData data)
		{
			if (data.Id != 0)
			{
				Heroes.Add(data.Id, data);
			}
		}

		public void AddGroup(UnitGroupData data)
		{
			if (data.Id != 0)
			{
				Groups.Add(data.Id, data);
			}
		}
	}
}
