/*
 * Melee effect spawner for one army. On a hit against a group it plays a side-specific melee
 * effect at a random point in the target's rectangle and nudges the target. On a hit against an
 * area it plays a large explosion instead. The base class decides when SpawnEffect runs, while
 * CanSpawnEffect limits which unit and hero types use this effect.
 */
using System.Collections;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitAutoBattleMeleeEffect : UnitAutoBattleEffect
    {
        internal override void Initialize(GameInfo gameInfo, IGameResources gameResources, GridMap gridMap, UnitAutoBattleViewManager viewManager, UnitBattleArmy army, UnitBattleArmy oponentArmy, float cooldown)
        {
            base.Initialize(gameInfo, gameResources, gridMap, viewManager, army, oponentArmy, cooldown);
            // The effect type is fixed by the army's side when the effect is initialized.
            EffectId = army.IsLeftSideArmy ? ObjectTypeId.Melee2EffectLeft : ObjectTypeId.Melee2EffectRight;
        }

        protected override void SpawnEffect(IUnitAutoBattleGroupView spawner, IUnitAutoBattleGroupView target)
        {
            var spawnerModel = spawner.Model;
            var targetModel = target.Model;

            // Only one effect is played per hit, whatever the group size, at a random grid point
            // inside the target's rectangle.
            Vector2 spawnPosition = GetWorldPosition(GetRandomPointOnRect(targetModel.Position));
            var effectResource = GetEffectResource<IAutoBattleEffect>(spawnPosition, EffectId);
            StartCoroutine(SpawnTargetable(target, effectResource));
        }

        protected override void SpawnEffect(IUnitAutoBattleGroupView spawner, Rect targetPosition)
        {
            var spawnerModel = spawner.Model;

            var from = GetRandomPointOnRect(spawnerModel.Position);
            // Prefers the point on the target's vertical center line at the spawner's height, and
            // falls back to a random point inside the rect when that point lies outside; e.g. a
            // spawner point with y=4 and a target rect spanning x 10..12 and y 0..5 gives (11, 4).
            var height = new Vector2(targetPosition.center.x, from.y);
            var to = targetPosition.Contains(height) ? height : GetRandomPointOnRect(targetPosition);

            Vector2 spawnPosition = GetWorldPosition(to);
            var effectResource = GetEffectResource<IAutoBattleEffect>(spawnPosition, ObjectTypeId.LargeExplosionRight);
            // Area targets have no group, so there is nothing to nudge.
            StartCoroutine(SpawnTargetable(null, effectResource));
        }

        /// <summary>
        /// The listed hero and unit types return true; every other type returns false.
        /// </summary>
        protected override bool CanSpawnEffect(UnitHeroTypeIdUnion unitGroupType)
        {
            if (unitGroupType.IsHeroType)
            {
                switch (unitGroupType.HeroType)
                {
                    case HeroTypeId.Tarahan:
                    case HeroTypeId.Rurik:
                    case HeroTypeId.Lara:
                    case HeroTypeId.Tamara:
                    case HeroTypeId.Galates:
                        return true;
                    default:
                        return false;
                }
            }

            switch (unitGroupType.UnitType)
            {
                case UnitTypeId.LongRangeOne:
                case UnitTypeId.RangeAttack:
                case UnitTypeId.Infantry:
                case UnitTypeId.Crossbow:
                    return true;
                default: return false;
            }
        }

        private IEnumerator SpawnTargetable(IUnitAutoBattleGroupView target, IAutoBattleEffect effect)
        {
            if (target != null)
            {
                // The nudge happens as soon as the coroutine starts, before the effect plays.
                target.TakeHit();
            }

            yield return SpawnEffect(effect);
        }
    }
}
