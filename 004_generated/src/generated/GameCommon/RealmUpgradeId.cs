namespace Garrolor.Game
{
	public enum RealmUpgradeId
	{
		Walls,
		SeeOtherArmyDetails,
		SeeArmyOnNeighborTiles,
		Logistics,
		Pillager,
		Farming,
		Mining,
		Foresting,
		Engineering,
	}
}
