/*
 * Plays one burst of destruction effects when the army's tile building, alive at setup, is first
 * seen dead.
 */
using UnityEngine;

namespace Garrolor.Game
{
    class UnitAutoBattleBuildingDestructionEffect : UnitAutoBattleEffect
    {
        private UnitBattleArmy _army;
        /// <summary>
        /// Cleared on the first pass that sees the building dead, so the burst plays once. If the
        /// building was already dead at setup, it never plays.
        /// </summary>
        private bool _wasAlive;

        internal override void Initialize(GameInfo gameInfo, IGameResources gameResources, GridMap gridMap, UnitAutoBattleViewManager viewManager, UnitBattleArmy army, UnitBattleArmy oponentArmy, float cooldown) {
            base.Initialize(gameInfo, gameResources, gridMap, viewManager, army, oponentArmy, cooldown);
            
            EffectId = ObjectTypeId.AutoBattleBuildingDestruction;
            _army = army;
            _wasAlive = army.TileBuilding.IsAlive;
        }

        /// <summary>
        /// Skips the base started-and-unfinished gate, so the death check runs on every cooldown
        /// tick.
        /// </summary>
        protected override bool CanBeSpawned { get { return true; } }

        protected override void SpawnEffect(IUnitAutoBattleGroupView spawner, Rect targetPosition) {
            // Ten effects at random points inside the building's rect, each played and then
            // disposed by its own coroutine.
            for (int i = 0; i < 10; i++) {
                var point = GetRandomPointOnRect(_army.TileBuilding.Position);
                var effect = this.GetEffectResource<IAutoBattleEffect>(GetWorldPosition(point), EffectId);
                StartCoroutine(SpawnEffect(effect));
            }
        }

        protected override void SpawnEffects() {
            if (_wasAlive) {
                if (!_army.TileBuilding.IsAlive) {
                    _wasAlive = false;
                    SpawnEffect(null, _army.TileBuilding.Position);
                }
            }
        }
    }
}
