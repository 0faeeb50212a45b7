namespace Garrolor.Game
{
	public enum TileBuildingStatId
	{
		Storage,
		Income,
		Limit,
		Health,
		UnitCapacity,
		Damage,
		DamageRadius,
		RealmSize
	}
}
