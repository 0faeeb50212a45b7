/*
 * Building level cap; every building type gets the same cap of 10.
 */
namespace Garrolor.Game
{
	public static class GameConstants
	{
		public const byte MaxBuildingLevel = 10;

		public static byte GetMaxBuildingLevel(TileBuildingId buildingType)
		{
			return MaxBuildingLevel;
		}
	}
}
