/*
 * Base for periodic battle effects; each one is a component that must get its armies, view manager
 * and cooldown through Initialize before its first Update. Update adds frame time to an
 * accumulator and, while CanBeSpawned holds, runs a spawn pass whenever the accumulator reaches
 * the cooldown. The default pass asks CanSpawnEffect which groups may fire and picks a target for
 * each. Subclasses supply the visuals by overriding the SpawnEffect overloads, or replace the pass
 * entirely. When the battle model first reports finished, every running effect coroutine is
 * stopped.
 */
using System.Collections;
using System.Collections.Generic;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    abstract partial class UnitAutoBattleEffect: UnityMonoBehaviour
    {
        protected const int _maxEffectsrepGroup = 10;

        private GameInfo _gameInfo;
        private IGameResources _gameResources;
        private UnitAutoBattleViewManager _unitViewManager;
        private GridMap _gridMap;
        private UnitBattleArmy _army;
        private UnitBattleArmy _oponentArmy;
        private float _cooldown;
        private ObjectTypeId _effectId;
        /// <summary>
        /// Seconds gathered since the last spawn pass; reset to zero when a pass runs, so any
        /// overshoot is dropped.
        /// </summary>
        private float _timeAccumulator;
        private bool _isBattleFinished;

        protected ObjectTypeId EffectId { get { return _effectId; } set { _effectId = value; } }
        protected UnitBattleArmy Army { get { return _army; } }
        protected UnitBattleArmy OponentArmy { get { return _oponentArmy; } }
        protected UnitAutoBattleViewManager UnitViewManager { get { return _unitViewManager; } set { _unitViewManager = value; } }

        /// <summary>
        /// The default gate lets passes run only while the battle has started and has not yet
        /// finished.
        /// </summary>
        protected virtual bool CanBeSpawned
        {
            get
            {
                var unit = _unitViewManager.Model;
                return unit.IsStarted && !unit.IsFinished;
            }
        }

        internal virtual void Initialize(GameInfo gameInfo, IGameResources gameResources, GridMap gridMap, UnitAutoBattleViewManager viewManager, 
            UnitBattleArmy army, UnitBattleArmy oponentArmy, float cooldown)
        {
            _gameInfo = gameInfo;
            _gameResources = gameResources;
            _unitViewManager = viewManager;
            _gridMap = gridMap;
            _army = army;
            _oponentArmy = oponentArmy;
            _cooldown = cooldown;
        }

        protected Vector2 GetWorldPosition(Vector2 gridPosition) {
            return _gridMap.GridToWorld(gridPosition);
        }
        
        protected Vector2 GetRandomPointOnRect(Rect rect) {
            var xPoint = Random.Range(rect.xMin, rect.xMax);
            var yPoint = Random.Range(rect.yMin, rect.yMax);
            return new Vector2(xPoint, yPoint);
        }

        /// <summary>
        /// Runs as a coroutine so many effects can play at once; the effect is disposed only after
        /// its animation completes.
        /// </summary>
        protected IEnumerator SpawnEffect(IAutoBattleEffect effect) {
            yield return effect.PlayAnimation();
            effect.Dispose();
        }

        protected virtual void SpawnEffect(IUnitAutoBattleGroupView spawner, Rect targetPosition) {
        }

        protected virtual void SpawnEffect(IUnitAutoBattleGroupView spawner, IUnitAutoBattleGroupView target) {
        }

        protected virtual bool CanSpawnEffect(UnitHeroTypeIdUnion unitGroupType) {
            return false;
        }

        /// <summary>
        /// Each group whose view is standing still and whose type passes CanSpawnEffect fires once,
        /// at the first target found: a standing wall not owned by this army, else a random
        /// front-line opposing group, else the opposing tile building if it is alive. If the chosen
        /// target group is moving, that group's shot is cancelled; it does not fall through to the
        /// building.
        /// </summary>
        protected virtual void SpawnEffects() {
            foreach (var unitGroup in _army) {
                var spawner = _unitViewManager[unitGroup.Id];
                if (spawner.IsMoving)
                    continue;
                
                if (CanSpawnEffect(unitGroup.UnitType)) {
                    if (TryGetWallAsTarget(out var wallPosition)) {
                        SpawnEffect(spawner, wallPosition);
                    }
                    else if (TryGetGroupAsTarget(unitGroup, out var target)) {
                        var targetView = _unitViewManager[target.Id];
                        if (targetView.IsMoving)
                            continue;
                        
                        SpawnEffect(spawner, targetView);
                    }
                    else if (TryGetBuildingAsTarget(out var buildingPosition)) {
                        SpawnEffect(spawner, buildingPosition);
                    }
                }
            }
        }

        protected bool TryGetWallAsTarget(out Rect wallPosition) {
            var unit = _unitViewManager.Model;
            if (unit.Wall.IsAlive && unit.Wall.UserId != _army.UserId) {
                wallPosition = unit.Wall.Position;
                return true;
            }

            wallPosition = new Rect();
            return false;
        }

        protected bool TryGetBuildingAsTarget(out Rect buildingPosition) {
            if (_oponentArmy.TileBuilding.IsAlive) {
                buildingPosition = _oponentArmy.TileBuilding.Position;
                return true;
            }
            buildingPosition = new Rect();
            return false;
        }

        protected bool TryGetGroupAsTarget(UnitBattleGroup unitGroup, out UnitBattleGroup targetGroup) {
            return TryFindClosestGroup(unitGroup.Position, out targetGroup);
        }

        protected bool TryFindClosestGroup(Rect from, out UnitBattleGroup targetGroup) {
            return _oponentArmy.TryGetRandomGroupFromFirstLine(out targetGroup);
        }

        /// <summary>
        /// Waits until the view manager has a model. Coroutines are stopped only once. On later
        /// frames the spawn branch is tried again, which the default CanBeSpawned rejects after the
        /// finish.
        /// </summary>
        private void Update()
        {
            var model = _unitViewManager.Model;
            if (model == null) {
                return;
            }
            
            if (!_isBattleFinished && model.IsFinished) {
                StopAllCoroutines();
                _isBattleFinished = true;
            } else if (CanBeSpawned) {
                // The check comes before the increment. With cooldown 1 and 0.3 s frames, the
                // accumulator reads 0, 0.3, 0.6, 0.9, 1.2, so the pass runs on the fifth eligible
                // frame.
                if (_timeAccumulator >= _cooldown) {
                    _timeAccumulator = 0f;
                    SpawnEffects();
                }
                
                _timeAccumulator += Time.deltaTime;
            }
        }
    }
}
