/*
 * Tile commands: fetching tiles, collecting resources, and building, destroying or cancelling
 * buildings, roads and map signs.
 */
#region Using Directives

using System;

using PrineFen.Foundation;

#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameCommands_Tiles
    {
        void GetTiles(TileIdRect rect); // url
        void GetTiles(TileIdRect[] rect); // restclient
        /// <summary>
        /// Unlike the two rectangle overloads, fetching by tile ids returns a handle to wait on.
        /// </summary>
        IAsyncWaitHandle GetTiles(TileId[] tiles);

        // collect all
        void CollectResources(TileInfo tile);
        /// <summary>
        /// Collects only the given resources, where the overload above takes just the tile.
        /// </summary>
        void CollectResources(TileInfo tile, ResourceArray resources);

        void CollectAllResources();

        // Building
        void CreateBuilding(TileInfo tile, TileBuildingId buildingType, int level);
        void UpgradeBuilding(TileInfo tile);
        void DestroyBuilding(TileInfo tile);
        void CancelBuilding(TileInfo tile);
        /// <summary>
        /// Picks an income schema for the building by index.
        /// </summary>
        void SetIncomeSchemaForBuilding(ITileBuilding building, int incomeSchemaIndex);
        
        // Road
        
        void CreateOrUpgradeRoads(TileInfo tile);
        void DestroyRoads(TileInfo tile);
        void CancelRoads(TileInfo tile);
        /// <summary>
        /// Places a message sign on the tile, visible to the target user group.
        /// </summary>
        void CreateMapSign(TileInfo tile, String message, UserGroupId target);
    }
}
