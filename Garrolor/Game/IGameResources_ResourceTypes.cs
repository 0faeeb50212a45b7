/*
 * Declares methods that turn a game enum, plus a seed, level, side or flag, into an int resource
 * type id. IGameResources extends this interface and takes such an id in GetResource(int) and
 * GetResource<T>(int) to return the matching IUnityResource, so each method's result is meant for
 * those lookups rather than for use on its own.
 */
namespace Garrolor.Game {

    public interface IGameResources_ResourceTypes {

        int GetTileTypeId(TileTypeId type, int seed);

        int GetTileStrongholdTypeId(TileTypeId type, int seed);

        int GetTileCoastsTypeId(TileTypeId type, int seed, int sideId);

        int GetTileBuildingTypeId(TileBuildingId buildingId, int level, int seed);

        int GetTileBuildingPlaceholderTypeId(TileTypeId type, int seed, bool isNeutral);

        int GetTileBuildingBasementTypeId(TileTypeId type, int seed);

        int GetTileDecorationTypeId(TileTypeId type, TileDecorationTypeId decorationId, int seed);

        int GetTilePatchTypeId(TileTypeId type, int groupId, int seed);

        int GetTileRoadsTypeId(TileTypeId type, int level, int seed, bool stronghold);

        int GetTileBattleTypeId(TileTypeId tileType, bool isBattleTIle);

        int GetTileWorldTypeId(TileTypeId type, int seed, bool isCapital = false, bool isNeutralCamp = false);

        int GetRidgeTypeId(int ridgeId, int seed);

        int GetWorldMapBorderTypeId();

        int GetWorldMapRouteTypeId(int deltaSides);

        int GetBorderWallTypeId(int level);

        int GetBorderTowerTypeId(int level);

        int GetBorderConstructionTypeId();

        /// <summary>
        /// Units need a level but heroes do not, and mapView selects between the map-view and
        /// tile-view ids for the same unit.
        /// </summary>
        int GetUnitTypeId(UnitTypeId unitType, int level, bool mapView);

        int GetUnitTypeId(HeroTypeId unitType, bool mapView);

        int GetUnitSelctionMarkTypeId(UnitTypeId unitType);

        int GetUnitSelctionMarkTypeId(HeroTypeId heroType);

        int GetUnitTentTypeId(UnitTypeId unitType);

        int GetBattleDustTypeId(UnitTypeId unitType);

        int GetBattleDustTypeId(HeroTypeId unitType);

        /// <summary>
        /// Alias names in ObjectTypeId share their target's value, so for example Troopers and
        /// WorldUnit both pass 11 and get the same id.
        /// </summary>
        int GetObjectTypeId(ObjectTypeId objetType);

    }

}
