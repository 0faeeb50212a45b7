/*
 * Marks the component as the arrow-round effect. A group may fire it only if it is an archer: hero
 * groups are tested by hero type and all other groups by unit type.
 */
namespace Garrolor.Game
{
    class UnitAutoBattleArrowEffect : UnitAutoBattleTragetableEffect
    {
        internal override void Initialize(GameInfo gameInfo, IGameResources gameResources, GridMap gridMap, UnitAutoBattleViewManager viewManager, 
            UnitBattleArmy army, UnitBattleArmy oponentArmy, float cooldown) {
            base.Initialize(gameInfo, gameResources, gridMap, viewManager, army, oponentArmy, cooldown);
            EffectId = ObjectTypeId.AutoBattleArrowRound;
        }

        protected override bool CanSpawnEffect(UnitHeroTypeIdUnion unitGroupType) {
            if (unitGroupType.IsHeroType) {
                return unitGroupType.HeroType == HeroTypeId.Archer;
            } else {
                return unitGroupType.UnitType == UnitTypeId.Archer;
            }
        }
    }   
}
