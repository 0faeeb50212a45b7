/*
 * Unit and hero commands: creating, dismissing and upgrading units and heroes, and moving,
 * attacking with, merging and stopping groups.
 */
#region Using Directives

using System;

using PrineFen.Foundation;

#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameCommands_Units
    {
        /// <summary>
        /// Raised with the tile id carried in DataEventArgs.
        /// </summary>
        event EventHandler<DataEventArgs<TileId>> CreateRouteStoppedByServer;
        
        /// <summary>
        /// Count defaults to 1.
        /// </summary>
        void CreateUnit(TileInfo tile, UnitTypeId unitType, int count = 1);

        void DismissUnits(int[] unitIds);
        void CancelUnitSpawn(TileInfo tile, UnitSpawn unitSpawnTask);
        
        void CreateHero(HeroStoreItem heroInfo, TileInfo tile);
        void CancelHeroSpawn(TileInfo tile, HeroSpawn spawnTask);
        void DismissHero(HeroInfo hero);
        
        IAsyncWaitHandle GetAltarHeroes();

        /// <summary>
        /// Manual defaults to false.
        /// </summary>
        void Attack(UnitGroup group, TileId targetPosition, bool manual = false);

        void Move(UnitGroup group, TileId[] path);

        void MoveImmediately(UnitGroup group, TileId path);

        void Merge(UnitGroup group, UnitGroup group2);

        void CaptureTile(UnitGroup group);

        void Stop(UnitGroup group);

        /// <summary>
        /// Takes both the new and the garrison heroes and units for the tile, and returns a handle.
        /// </summary>
        IAsyncWaitHandle MoveToGarrison(TileInfo tile, int[] heroes, UnitArray units, int[] garrisonHeroes, UnitArray garrisonUnits);
        
        void UpgradeUnit(TileInfo tile, UnitTypeId type);
        void CancelUpgradeUnit(TileInfo tile, UnitUpgrade task);
    }
}
