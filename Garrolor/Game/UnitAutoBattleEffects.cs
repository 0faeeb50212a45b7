/*
 * Sets up every effect for one battle from the view manager's model. For each army it creates a
 * labelled child holding arrow, building-arrow, fireball and melee effect components aimed at the
 * other army. It then adds destruction watchers for the wall and for each tile building that is
 * alive at setup. Each Initialize call creates a fresh set of children.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    class UnitAutoBattleEffects : UnityMonoBehaviour
    {
        private GameInfo _gameInfo;
        private IGameResources _gameResources;
        private UnitAutoBattleViewManager _unitViewManager;
        private GridMap _gridMap;

        internal void Initialize(GameInfo gameInfo, IGameResources gameResources, GridMap gridMap, UnitAutoBattleViewManager viewManager)
        {
            var model = viewManager.Model;
            
            _gameInfo = gameInfo;
            _gameResources = gameResources;
            _unitViewManager = viewManager;
            _gridMap = gridMap;
            
            // The defender's cooldowns get 0.13 s added, so its passes run on a slightly longer
            // period than the attacker's matching effects.
            AddEffectsToGroup(model.AttackerArmy, model.DefenderArmy, 0f);
            AddEffectsToGroup(model.DefenderArmy, model.AttackerArmy, 0.13f);
            AddWallEffect();
            AddBuildingEffect(model.AttackerArmy);
            AddBuildingEffect(model.DefenderArmy);
        }

        private void AddEffectsToGroup(UnitBattleArmy army, UnitBattleArmy oponentarmy, float additionalCooldown = 0f) {
            // The child name shows the side, e.g. "IsAttackerArmy = True".
            var parent = this.gameObject.CreateChild(string.Format("IsAttackerArmy = {0}", army.IsAttacker));
            
            var arrowEffectGo = parent.CreateChild("Arrows");
            var buildingArrowEffectGo = parent.CreateChild("BuildingsArrows");
            var fireballEffectGo = parent.CreateChild("Fireballs");
            var meleeEffectGo = parent.CreateChild("MeleeEffects");
            
            var arrowEffect = arrowEffectGo.AddComponent<UnitAutoBattleArrowEffect>();
            var buildingArrowEffect = buildingArrowEffectGo.AddComponent<UnitAutoBattleBuildingArrowEffect>();
            var fireballEffect = fireballEffectGo.AddComponent<UnitAutoBattleFireballEffect>();
            var meleeEffect = meleeEffectGo.AddComponent<UnitAutoBattleMeleeEffect>();
            
            // Cooldowns in seconds are arrows 1, building arrows 0.7, fireballs 1.5 and melee 0.8,
            // each plus the offset; defender arrows, for example, use 1.13.
            arrowEffect.Initialize(_gameInfo, _gameResources, _gridMap, _unitViewManager, army, oponentarmy, 1f + additionalCooldown);
            buildingArrowEffect.Initialize(_gameInfo, _gameResources, _gridMap, _unitViewManager, army, oponentarmy, 0.7f + additionalCooldown);
            fireballEffect.Initialize(_gameInfo, _gameResources, _gridMap, _unitViewManager, army, oponentarmy, 1.5f + additionalCooldown);
            meleeEffect.Initialize(_gameInfo, _gameResources, _gridMap, _unitViewManager, army, oponentarmy, 0.8f + additionalCooldown);
        }

        private void AddWallEffect() {
            // Added only if the wall is alive now. It gets no armies and a 0.01 s cooldown, so it
            // is checked almost every frame.
            if (_unitViewManager.Model.Wall.IsAlive) {
                var effectGo = gameObject.CreateChild("WallDestruction");
                var effect = effectGo.AddComponent<UnitAutoBattleWallDestructionEffect>();
                effect.Initialize(_gameInfo, _gameResources, _gridMap, _unitViewManager, null, null, 0.01f);
            }
        }

        private void AddBuildingEffect(UnitBattleArmy army) {
            // The same rule applies per army, so a tile building already dead at setup gets no
            // watcher.
            if (army.TileBuilding.IsAlive) {
                var effectGo = gameObject.CreateChild("BuildingDestruction");
                var effect = effectGo.AddComponent<UnitAutoBattleBuildingDestructionEffect>();
                effect.Initialize(_gameInfo, _gameResources, _gridMap, _unitViewManager, army, null, 0.01f);
            }
        }
    }
}
