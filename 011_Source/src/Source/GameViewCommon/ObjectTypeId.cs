namespace Garrolor.Game {
    public enum ObjectTypeId {

        SubtileData,

        SubtileScaffolding,

        SubtileStorage,

        MapSign,

        BonusChest,

        DestroyBuildingEffect,

        TileScaffolding,

        TileBattleDust,

        TileStorage,

        TileSelection,

        WorldTileSelection,

        WorldUnit,

        WorldHero,
        
        WorldMapSign,

        WorldBonusChest,

        AutoBattleFriendlyGroup,

        AutoBattleEnemyGroup,

        MapWater,

        UnitRouteSegment,

        UnitRouteSegmentNode,

        UnitRealmSelectSegment,

        DamageRangeIntermediateSelection,

        DamageRangeFinalSelection,

        WallsScaffolding,

        GarrisonFrame,

        WallExplosionEffect,

        FriendlyUnitExplosionEffect,

        EnemyUnitExplosionEffect,

        ArrowEffect,

        FireballEffect,

        MoveInstantlyPoint
        

    }

}
