/*
 * Serializable extra tile details: building, hero type, unit type and unit owner id.
 */
using System;

namespace Garrolor.Game
{
	[Serializable]
	public sealed class TileAdditionalInfo
	{
		public TileBuildingId BuildingType { get; set; }
		public HeroTypeId HeroType { get; set; }
		public UnitTypeId UnitType { get; set; }
		public int UnitOwnerId { get; set; }
	}
}
