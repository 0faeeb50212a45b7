/*
 * Lists the object kinds that GetObjectTypeId maps to resource type ids. The distinct members are
 * numbered in order from 0 to 38, and each alias below reuses one of those numbers. Adding or
 * removing a distinct member shifts the value of every member after it, and every alias moves with
 * its target.
 */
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

        MoveInstantlyPoint,

        ResourceBox,

        WorldHexRelationSign,

        ConstView22x13,

        LargeExplosionRight,

        Melee2EffectLeft,

        Melee2EffectRight,

        DamageForeground,

        DangerForeground,

        // Other versions' names.
        Selection_Tile = TileSelection,

        Selection_WorldTile = WorldTileSelection,

        WorldGarrolorSelection = WorldTileSelection,

        Troopers = WorldUnit,

        Hero = WorldHero,

        Water = MapWater,

        WaterTileBump = MapWater,

        Storage = SubtileStorage,

        Scaffoldings = SubtileScaffolding,

        ScaffoldingConstruction = SubtileScaffolding,

        BuildingConstruction = SubtileScaffolding,

        AutomaticScaffolding = TileScaffolding,

        RoadScaffoldings = TileScaffolding,

        RoadScaffholdings = TileScaffolding,

        WallScaffoldings = WallsScaffolding,

        DestroyBuildingScaffoldings = DestroyBuildingEffect,

        AutoBattleBuildingDestruction = DestroyBuildingEffect,

        BattleFog = TileBattleDust,

        BattleEffectFogTypeId = TileBattleDust,

        BattleGroupFriendly = AutoBattleFriendlyGroup,

        BattleGroupEnemy = AutoBattleEnemyGroup,

        ForwardRushTeleport = MoveInstantlyPoint,

        LeftSideUnitGroupRootView = AutoBattleFriendlyGroup,

        RightSideUnitGroupRootView = AutoBattleEnemyGroup,

        MapUnitWaypointSmall = UnitRouteSegment,

        RouteWaypointSmall = UnitRouteSegment,

        MapUnitWaypointBig = UnitRouteSegmentNode,

        RouteWaypointBig = UnitRouteSegmentNode,

        RealmSelectPointHigLite = UnitRealmSelectSegment,

        RealmDamageRangeIntermediateSelection = DamageRangeIntermediateSelection,

        RealmDamageRangeFinalSelection = DamageRangeFinalSelection,

        BackgroundHighlightSide = DamageRangeIntermediateSelection,

        BackgroundHighlightSideDamaged = DamageRangeFinalSelection,

        BattleEffectWallDamageTypeId = WallExplosionEffect,

        BattleEffectFriendlyUnitExplosionTypeId = FriendlyUnitExplosionEffect,

        BattleEffectEnemyUnitExplosionTypeId = EnemyUnitExplosionEffect,

        AutoBattleArrowRound = ArrowEffect,

        BattleEffectArrowTypeId = ArrowEffect,

        AutoBattleFireballRound = FireballEffect,

        BattleEffectFireballTypeId = FireballEffect
        

    }

}
