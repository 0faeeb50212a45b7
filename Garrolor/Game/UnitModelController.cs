/*
 * Drives one unit's 3D model through four actions: idle, walk, run and fight. SetAction picks the
 * action, builds a path through the owning tile view for walk and run, and restarts a random
 * countdown. UpdateModel must then be called each frame: it sets the animator's bool parameters,
 * advances the current action and counts that timer down. Movement steps along the path points
 * and, at the end, calls SetAction again with the follow-up action, so a walk ends in idle and a
 * run ends in fight. Position changes are saved back to the parent view under the unit's id.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitModelController
    {
        private UnitRemoteId _id;
        private ActionForUnit _currentAction;
        private Vector3 _targetPosition;
        private IUnityResource _unit;
        private Animator _animator;
        private Transform _basement;
        /// <summary>
        /// Path from the unit's position to the current target; it is cleared on every SetAction
        /// and only filled for GoTo and RunTo.
        /// </summary>
        private Vector3[] _way;
        /// <summary>
        /// Index of the path point last reached; movement always heads for the point after it.
        /// </summary>
        private int _currentWayPoint;
        private UnitRemoteId _unitInfo;
        private UnitTileView _parrent;

        /// <summary>
        /// Seconds left before an idle melee unit picks a new spot; UpdateModel lowers it by the
        /// frame time.
        /// </summary>
        private float _timeToChange;
        private float _runSpeed = 0.1f;
        private float _walkSpeed = 0.1f;

        private string _walkAnimationParameter = "walk";
        private string _runAnimationParameter = "run";
        private string _attackAnimationParameter = "attack";

        internal UnitModelController(UnitRemoteId id, IUnityResource unit, Transform basement, UnitTileView parrent, UnitRemoteId unitInfo)
        {
            _id = id;
            _unit = unit;
            // The animator is optional, so every animator call below is guarded by a null check.
            _animator = _unit.RootTransform.GetComponent<Animator>();
            if (_animator != null)
            {
                // Starting the idle clip at a random normalized time between 0 and 1 gives each
                // unit its own loop phase.
                _animator.Play("idle", 0, UnityEngine.Random.Range(0f,1f));
            }
            _basement = basement;
            _parrent = parrent;
            _currentAction = ActionForUnit.Idle;
            _unitInfo = unitInfo;

            // Units and heroes carry different type fields, so the speed table is looked up with
            // whichever one applies.
            UnitCharacteristics.UnitBattleCharacteristics unitCharacteristic = new UnitCharacteristics.UnitBattleCharacteristics();
            if (unitInfo.IsUnit)
            {
                unitCharacteristic = UnitCharacteristics.GetBattleCharacteristicsForUnit(unitInfo.UnitType);
            }
            else
            {
                unitCharacteristic = UnitCharacteristics.GetBattleCharacteristicsForUnit(unitInfo.HeroType);
            }
            _runSpeed = unitCharacteristic.RunSpeed;
            _walkSpeed = unitCharacteristic.WalkSpeed;

            _targetPosition = _unit.Position;
            ResetTime();
        }

        /// <summary>
        /// Changing the id also saves the current position under the new id.
        /// </summary>
        public UnitRemoteId Id { get { return _id; } set { _id = value; _parrent.SaveUnitPosition(_id, _unit.Position); } }
        
        public IUnityResource Model { get { return _unit; } }
        
        public int UnitUniqueTypeId
        {
            get
            {
                if (_unitInfo.IsUnit)
                {
                    return UnitTileView.GetUnitUniqueTypeId(_unitInfo.UnitType);
                }
                return UnitTileView.GetUnitUniqueTypeId(_unitInfo.HeroType);
            }
        }

        public int UserId { get { return _unitInfo.Group.UserId; } }

        /// <summary>
        /// True only for units, never for heroes, and only for these four unit types; only these
        /// units wander while idle.
        /// </summary>
        public bool IsMelee
        {
            get
            {
                if (_unitInfo.IsUnit)
                {
                    var unitType = _unitInfo.UnitType;
                    return (unitType == UnitTypeId.Knight || unitType == UnitTypeId.Cataphract ||
                            unitType == UnitTypeId.Archer || unitType == UnitTypeId.Dragon);
                }
                return false;
            }
        }

        public void UpdateModel() 
        {
            // The animator bools are written every frame, so exactly one of walk, run and attack
            // ends up true, or none for Idle.
            switch (_currentAction)
            {
                case ActionForUnit.Idle:
                    {
                        if (_animator != null)
                        {
                            _animator.SetBool(_walkAnimationParameter, false);
                            _animator.SetBool(_runAnimationParameter, false);
                            _animator.SetBool(_attackAnimationParameter, false);
                        }
                        UpdateIdle();
                    }
                    break;
                case ActionForUnit.GoTo:
                    {
                        if (_animator != null)
                        {
                            _animator.SetBool(_walkAnimationParameter, true);
                            _animator.SetBool(_runAnimationParameter, false);
                            _animator.SetBool(_attackAnimationParameter, false);
                        }

                        UpdateWalk();
                    }
                    break;
                case ActionForUnit.RunTo:
                    {
                        if (_animator != null)
                        {
                            _animator.SetBool(_runAnimationParameter, true);
                            _animator.SetBool(_walkAnimationParameter, false);
                            _animator.SetBool(_attackAnimationParameter, false);
                        }

                        UpdateRun();
                    }
                    break;
                case ActionForUnit.FightTo:
                    {
                        if (_animator != null)
                        {
                            _animator.SetBool(_attackAnimationParameter, true);
                            _animator.SetBool(_walkAnimationParameter, false);
                            _animator.SetBool(_runAnimationParameter, false);
                        }

                        UpdateAttack();
                    }
                    break;
            }
            // The countdown goes down after the action runs, so a value reset inside SetAction
            // this frame already loses one frame's time.
            _timeToChange -= Time.deltaTime;
        }

        public ActionForUnit CurrentAction { get { return _currentAction; } }

        public Vector3 CurrentTarget { get { return _targetPosition; } }

        /// <summary>
        /// The parameter means different things per action: the spot to stand on for Idle, the
        /// path's end for GoTo and RunTo, and the stored target for FightTo.
        /// </summary>
        public void SetAction(ActionForUnit action, Vector3 parameter)
        {
            // Idle and FightTo keep this null, so UpdateMove must only run while the action is
            // GoTo or RunTo.
            _way = null;

            switch (action)
            {
                case ActionForUnit.Idle:
                    // Idle places the model directly on the spot, without movement.
                    _unit.Position = parameter;
                    _parrent.SaveUnitPosition(_id, _unit.Position);
                    // Idle lasts between 5 and 120 seconds before a melee unit walks again.
                    ResetTime(5, 120);
                    break;
                case ActionForUnit.GoTo:
                    _way = _parrent.CreatePath(_unit.Position, parameter);
                    ResetTime();
                    break;
                case ActionForUnit.RunTo:
                    _way = _parrent.CreatePath(_unit.Position, parameter);
                    ResetTime();
                    break;
                case ActionForUnit.FightTo:
                    var attackRotation = _parrent.GetAttackRotation(_id);
                    if (attackRotation != null)
                    {
                        // The parent transform's rotation is taken out of the attack rotation
                        // before it is applied to the model.
                        _unit.Rotation = attackRotation.Value * Quaternion.Inverse(_unit.ParentTransform.rotation);
                    }

                    if (_animator != null)
                    {
                        _animator.SetBool(_attackAnimationParameter, true);
                        _animator.SetBool(_walkAnimationParameter, false);
                        _animator.SetBool(_runAnimationParameter, false);
                        // The attack clip also starts at a random normalized time.
                        _animator.Play("attack", 0, UnityEngine.Random.Range(0f, 1f));
                    }
                    ResetTime(0.5f, 5);
                    break;
                default:
                    ResetTime();
                    break;
            }
            // These are set after the switch, so a path built above is always walked from its
            // start and toward the new target.
            _currentWayPoint = 0;
            _currentAction = action;
            _targetPosition = parameter;
        }

        /// <summary>
        /// The position is saved before the model is disposed; after this call the controller must
        /// not be updated again.
        /// </summary>
        public void Release()
        {
            _parrent.SaveUnitPosition(_id, _unit.Position);
            _parrent = null;
            _unit.Dispose();
            _unit = null;
        }

        void UpdateIdle()
        {
            // Only melee units leave idle, and only after the countdown reaches zero.
            if (_timeToChange <= float.Epsilon && IsMelee)
            {
                var point = _parrent.GetNewPositionForUnit(_id);
                SetAction(ActionForUnit.GoTo, point);
            }
        }

        void UpdateWalk()
        {
            UpdateMove(_walkSpeed, ActionForUnit.Idle, _targetPosition);
        }

        void UpdateRun()
        {
            // On arrival a run switches to FightTo, passing the target scaled by two as that
            // action's parameter.
            UpdateMove(_runSpeed, ActionForUnit.FightTo, _targetPosition * 2);
        }

        void UpdateRespawn()
        {
            // The model is placed at a respawn spot and then runs to an attack position given by
            // the parent view.
            _unit.Position = _parrent.GetNewRespawnPosition(_id);
            _parrent.SaveUnitPosition(_id, _unit.Position);

            SetAction(ActionForUnit.RunTo, _parrent.GetNewAttackPosition(_id));
        }

        /// <summary>
        /// Once the model stands exactly on the target it switches to onEndAction; otherwise it
        /// moves one step toward the next path point and advances the index when that point is
        /// reached.
        /// </summary>
        void UpdateMove(float speed, ActionForUnit onEndAction, Vector3 target)
        {
            Vector3 currentPosition = _unit.Position;
            if (currentPosition != _targetPosition)
            {
                // Speed is in units per second, so the step scales with frame time; at speed 2 and
                // 0.016 s it is 0.032.
                float step = speed * Time.deltaTime;
                bool finaleStep;
                MoveForStep(currentPosition, step, _way[_currentWayPoint + 1], out finaleStep);
                if (finaleStep)
                {
                    _currentWayPoint++;
                    if (_currentWayPoint == _way.Length)
                    {
                        SetAction(onEndAction, target);
                    }
                }
            }
            else
            {
                SetAction(onEndAction, target);
            }
        }

        void MoveForStep(Vector3 currentPosition, float step, Vector3 target, out bool finaleStep)
        {
            var newPosition = GetTargetPoint(currentPosition, step, target, out finaleStep);
            // The model faces the path point before its position changes.
            TurnTo(target);
            _unit.Position = newPosition;
            _parrent.SaveUnitPosition(_id, _unit.Position);
        }

        void UpdateAttack()
        {
        }

        void TurnTo(Vector3 target)
        {
            Vector3 turnDirection = (target - _unit.Position).normalized;
            // A zero direction, when the model already stands on the point, would give no valid
            // look rotation, so the rotation is then kept.
            if (turnDirection.magnitude > float.Epsilon)
            {
                _unit.Rotation = Quaternion.LookRotation(turnDirection);
            }
        }

        /// <summary>
        /// Moves at most step toward the target and snaps onto it when the step reaches it. From
        /// (0,0,0) toward (3,0,4), a distance of 5: step 0.5 gives (0.3,0,0.4) with finaleStep
        /// false, while step 6 returns (3,0,4) with finaleStep true.
        /// </summary>
        Vector3 GetTargetPoint(Vector3 currentPosition, float step, Vector3 targetPosition, out bool finaleStep)
        {
            Vector3 direction = targetPosition - currentPosition;
            var position = currentPosition;
            if (step < direction.magnitude)
            {
                position += (direction.normalized * step);
                finaleStep = false;
            }
            else
            {
                position = targetPosition;
                finaleStep = true;
            }
            return position;
        }

        /// <summary>
        /// Converts a point from the model's parent space into the basement's local space by going
        /// through world space; BasementToPivot is the inverse.
        /// </summary>
        Vector3 PivotToBasement(Vector3 position)
        {
            var pos1 = _unit.ParentTransform.TransformPoint(position);
            return _basement.InverseTransformPoint(pos1);
        }

        Vector3 BasementToPivot(Vector3 position)
        {
            var pos = _basement.TransformPoint(position);
            return _unit.ParentTransform.InverseTransformPoint(pos);
        }

        /// <summary>
        /// Unity's float Random.Range includes both ends, so the defaults give a countdown of 1 to
        /// 10 seconds.
        /// </summary>
        void ResetTime(float minT = 1, float maxT = 10)
        {
            _timeToChange = UnityEngine.Random.Range(minT, maxT);
        }
    }
}
