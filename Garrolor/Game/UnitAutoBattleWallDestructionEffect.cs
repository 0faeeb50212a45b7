/*
 * Plays a burst of large explosions along the wall once, on the update where the wall stops being
 * alive. The wall's state is recorded at initialization, so a wall that is already destroyed by
 * then never triggers the burst.
 */
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitAutoBattleWallDestructionEffect : UnitAutoBattleEffect
    {
        private UnitBattleWall _wall;
        private bool _wasWallAlive;
        
        internal override void Initialize(GameInfo gameInfo, IGameResources gameResources, GridMap gridMap, UnitAutoBattleViewManager viewManager,
            UnitBattleArmy army, UnitBattleArmy oponentArmy, float cooldown)
        {
            base.Initialize(gameInfo, gameResources, gridMap, viewManager, army, oponentArmy, cooldown);
            EffectId = ObjectTypeId.LargeExplosionRight;

            _wall = viewManager.Model.Wall;
            _wasWallAlive = _wall.IsAlive;
        }

        /// <summary>
        /// Spawning is always allowed here; the actual trigger is the wall-state check in
        /// SpawnEffects.
        /// </summary>
        protected override bool CanBeSpawned => true;

        protected override void SpawnEffect(IUnitAutoBattleGroupView spawner, Rect targetPosition)
        {
            // Splits the wall height into ten slices and places eight explosions on the center
            // line at slices 1 to 8; e.g. a height of 20 gives y = 2, 4, ..., 16.
            float wallTileHeight = targetPosition.height / 10;
            for (int i = 1; i < 9; ++i)
            {
                var pos = new Vector2(targetPosition.center.x, wallTileHeight * i);
                IAutoBattleEffect effectResource = GetEffectResource<IAutoBattleEffect>(GetWorldPosition(pos), EffectId);
                StartCoroutine(SpawnEffect(effectResource));
            }
        }

        protected override void SpawnEffects()
        {
            if (_wasWallAlive && !_wall.IsAlive)
            {
                // Cleared first so that the burst fires only once.
                _wasWallAlive = false;
                SpawnEffect(spawner: null, targetPosition: _wall.Position);
            }
        }
    }
}
