/*
 * Marks the component as the fireball-round effect. A group may fire it only as a mage hero group
 * or a wizard unit group; whether the group is a hero type decides which field is tested.
 */
namespace Garrolor.Game
{
    class UnitAutoBattleFireballEffect : UnitAutoBattleTragetableEffect
    {
        internal override void Initialize(GameInfo gameInfo, IGameResources gameResources, GridMap gridMap, UnitAutoBattleViewManager viewManager, 
            UnitBattleArmy army, UnitBattleArmy oponentArmy, float cooldown) {
            base.Initialize(gameInfo, gameResources, gridMap, viewManager, army, oponentArmy, cooldown);
            EffectId = ObjectTypeId.AutoBattleFireballRound;
        }

        protected override bool CanSpawnEffect(UnitHeroTypeIdUnion unitGroupType) {
            if (unitGroupType.IsHeroType) {
                return unitGroupType.HeroType == HeroTypeId.Mage;
            } else {
                return unitGroupType.UnitType == UnitTypeId.Wizard;
            }
        }
    }   
}
