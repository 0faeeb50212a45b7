/*
 * Base for projectile effects: each effect flies from a start point to a target point, and when it
 * finishes an explosion spawns at its target position and the target group, if there is one, takes
 * a hit. Group attacks fire one projectile per unit, up to ten, but only the first one carries the
 * explosion and hit, so a group is nudged once per attack. Derived classes set EffectId for the
 * projectile. The explosion type is chosen by army side for group targets and is the large
 * explosion for area targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    internal abstract class UnitAutoBattleTragetableEffect : UnitAutoBattleEffect
    {
        /// <summary>
        /// The explosion used against unit groups, chosen by the army's side.
        /// </summary>
        ObjectTypeId _explosionType;

        internal override void Initialize(GameInfo gameInfo, IGameResources gameResources, GridMap gridMap, UnitAutoBattleViewManager viewManager, 
            UnitBattleArmy army, UnitBattleArmy oponentArmy, float cooldown)
        {
            base.Initialize(gameInfo, gameResources, gridMap, viewManager, army, oponentArmy, cooldown);

            _explosionType = army.IsLeftSideArmy ? ObjectTypeId.Melee2EffectLeft : ObjectTypeId.Melee2EffectRight;
        }

        /// <summary>
        /// Fires a single projectile from the center of one rect to a random point in the other,
        /// ending in a large explosion with no group hit.
        /// </summary>
        protected virtual void SpawnEffect(Rect from, Rect to)
        {
            Vector2 startPosition = GetWorldPosition(@from.center);
            Vector2 targetPosition = GetWorldPosition(GetRandomPointOnRect(to));

            var effectResource = GetEffectResource<ITargetableEffect>(startPosition, EffectId);
            effectResource.StartPosition = startPosition;
            effectResource.TargetPosition = targetPosition;
            StartCoroutine(SpawnTargetable(null, effectResource, ObjectTypeId.LargeExplosionRight, true));
        }

        /// <summary>
        /// Fires a single projectile at a group, ending in the side-specific explosion and a hit on
        /// that group.
        /// </summary>
        protected virtual void SpawnEffect(Rect from, IUnitAutoBattleGroupView target)
        {
            var targetPosition = target.Model.Position;

            Vector2 startPosition = GetWorldPosition(from.center);
            Vector2 targetPoint = GetWorldPosition(GetRandomPointOnRect(targetPosition));

            var effectResource = GetEffectResource<ITargetableEffect>(startPosition, EffectId);
            effectResource.StartPosition = startPosition;
            effectResource.TargetPosition = targetPoint;

            StartCoroutine(SpawnTargetable(target, effectResource, _explosionType, true));
        }

        protected override void SpawnEffect(IUnitAutoBattleGroupView spawner, IUnitAutoBattleGroupView target)
        {
            var spawnerModel = spawner.Model;
            var targetModel = target.Model;

            // Caps the projectiles per attack: a group of 25 fires 10, a group of 3 fires 3, and
            // an empty group fires none.
            const int maxSpawnCount = 10;

            for (int i = 0; i < spawnerModel.Count && i < maxSpawnCount; ++i)
            {
                var from = GetRandomPointOnRect(spawnerModel.Position);
                var to = GetRandomPointOnRect(targetModel.Position);

                Vector2 startPosition = GetWorldPosition(from);
                Vector2 targetPosition = GetWorldPosition(to);

                var effectResource = GetEffectResource<ITargetableEffect>(startPosition, EffectId);
                effectResource.StartPosition = startPosition;
                effectResource.TargetPosition = targetPosition;
                // Only i == 0 spawns the explosion and hit, so the target is nudged once however
                // many projectiles fly.
                StartCoroutine(SpawnTargetable(target, effectResource, _explosionType, i == 0));
            }
        }

        protected override void SpawnEffect(IUnitAutoBattleGroupView spawner, Rect targetPosition)
        {
            var spawnerModel = spawner.Model;

            const int maxSpawnCount = 10;

            for (int i = 0; i < spawnerModel.Count && i < maxSpawnCount; ++i)
            {
                var from = GetRandomPointOnRect(spawnerModel.Position);

                var height = new Vector2(targetPosition.center.x, from.y);
                // Each projectile aims at the target's vertical center line at its own start
                // height when that point falls inside the rect, and otherwise at a random point in
                // the rect.
                var to = targetPosition.Contains(height) ? height : GetRandomPointOnRect(targetPosition);

                Vector2 startPosition = GetWorldPosition(from);
                Vector2 targetPoint = GetWorldPosition(to);

                var effectResource = GetEffectResource<ITargetableEffect>(startPosition, EffectId);
                effectResource.StartPosition = startPosition;
                effectResource.TargetPosition = targetPoint;

                StartCoroutine(SpawnTargetable(null, effectResource, ObjectTypeId.LargeExplosionRight, i == 0));
            }
        }

        private IEnumerator SpawnTargetable(IUnitAutoBattleGroupView target, ITargetableEffect effect, ObjectTypeId explosionType, bool spawnExplosion)
        {
            // Waits for the projectile to finish, so the explosion appears at its TargetPosition
            // only after the flight.
            yield return SpawnEffect(effect);

            if (spawnExplosion)
            {
                IAutoBattleEffect explosionEffect = GetEffectResource<IAutoBattleEffect>(effect.TargetPosition, explosionType);

                if (target != null)
                {
                    // The target takes its hit when the explosion spawns, after the flight, not at
                    // launch.
                    target.TakeHit();
                }

                yield return SpawnEffect(explosionEffect);
            }
        }
    }
}
