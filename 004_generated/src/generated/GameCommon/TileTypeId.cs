namespace Garrolor.Game
{
	public enum TileTypeId
	{
		Undefined,
		Unreachable,
		Water,
		FarmingLand,
		Forest,
		Jungle,
		Hills,
		Mountains,
		Swamp,
		Desert,
		Ridge
	}
}
