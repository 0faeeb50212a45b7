/*
 * Keeps one Unity model per unit group in step with the group's task: it builds the model from the
 * group's hero or strongest unit type and colors it by the owner's relation to the player. Each
 * Update moves and turns the model toward a target pose and drives the Animator toward a target
 * animation. UpdateTaskView derives those targets from the task recorded on the previous call,
 * then records the group's current task, so a new task shows one call later. Selection marks and
 * battle dust are parented under the model root and must be disposed before the model is replaced.
 */
using System;
using UnityEngine;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	internal sealed class UnitGroupResourceController : IDisposable
	{
		#region SceneModel

		/// <summary>
		/// Pairs the unit resource with the Animator on its root. The controller calls Dispose on
		/// its _resource field directly, so the cleared fields stick; a copy of the struct would
		/// keep its own references.
		/// </summary>
		private struct SceneModel
		{
			private IUnityResource _unityResource;
			private Animator _animator;

			public IUnityResource UnitResource
			{
				get { return _unityResource; }
			}
			public Animator UnitAnimator
			{
				get { return _animator; }
			}
			public Transform RootTransform
			{
				get
				{
					return _unityResource == null
						? null
						: _unityResource.RootTransform;
				}
			}

			public SceneModel(IUnityResource unitResource)
			{
				_unityResource = unitResource;
				// The Animator is looked up once, here; a null resource leaves both fields null.
				_animator = unitResource != null ? unitResource.RootTransform.GetComponent<Animator>() : null;
			}

			/// <summary>
			/// Only the first call disposes; the cleared field makes later calls do nothing.
			/// </summary>
			public void Dispose()
			{
				if (_unityResource != null)
				{
					_unityResource.Dispose();
					_unityResource = null;
					_animator = null;
				}
			}
		}

		#endregion
		#region Fields

		/// <summary>
		/// The default pose is the parent's local origin, turned 180 degrees about Y; idle, capture
		/// and route views return the model to this point.
		/// </summary>
		private static readonly Quaternion _defoultRotation = Quaternion.Euler(0, 180, 0);
		private static readonly Vector3 _defoultPosition = Vector3.zero;

		private GameInfo _gameInfo;
		private IGameResources _gameResources;
		/// <summary>
		/// Passed to every UnitGroupViewHelper conversion between map tiles and local positions.
		/// </summary>
		private TileId _pivotTileId;

		private UnitAnimationStates _currentAnimation;
		/// <summary>
		/// Normalized time of the current state, set only for death, victory and rear; other states
		/// report 1.
		/// </summary>
		private float _currentAnimationPhase;

		private UnitGroup _unitGroup;
		/// <summary>
		/// Last target that was not Walk, so UpdatePosition can restore it once moving or turning
		/// is done.
		/// </summary>
		private UnitAnimationStates _minorTargetAnimation;
		private UnitAnimationStates _targetAnimation;
		private Vector3 _targetPosition = _defoultPosition;
		private Quaternion _targetRotation = _defoultRotation;
		private Color _currentResourceColor = Color.white;
		/// <summary>
		/// Task the targets are computed from; UpdateTaskView replaces it with the group's current
		/// task after using it.
		/// </summary>
		private UnitTask _previousTask;

		private UnitTypeId _unitTypeId = UnitTypeId.Swordsman;
		private int _unitLevel = 1;
		private HeroTypeId _heroTypeId;
		/// <summary>
		/// Null when the owner is neither the player nor found in Users; GetResourceTypes then
		/// falls back to the group's own level for bandits.
		/// </summary>
		private IUserRealmInfo _realmInfo;

		private bool _isDisposed;
		private bool _isSelected;

		private SceneModel _resource;
		private IUnityResource _selectionResource;
		private IUnityResource _battleDustResource;

		#endregion
		#region Initialization

		/// <summary>
		/// Order matters: realm info feeds GetResourceTypes, the types pick the model in
		/// CreateResource, and UpdateTaskView runs before the pose is set, so the model starts at
		/// its first target instead of walking there. The selection mark needs the model root to
		/// parent under, and the random phase needs its Animator.
		/// </summary>
		internal UnitGroupResourceController(UnitGroup unitGroup, Transform parent, bool isSelected, IGameResources resources)
		{
			_gameInfo = GameInfo.Instance;
			_gameResources = resources;
			_pivotTileId = _gameInfo.Map.PivotTileId;
			_unitGroup = unitGroup;
			_isSelected = isSelected;

			if (_unitGroup.UserId == _gameInfo.Player.Id)
				_realmInfo = _gameInfo.Player.Realm;
			else
			{
				IUserInfo userInfo;
				bool isUserFound = _gameInfo.Users.TryGetValue(_unitGroup.UserId, out userInfo);
				_realmInfo = isUserFound ? userInfo.Realm : null;
			}

			GetResourceTypes(out _unitTypeId, out _heroTypeId, out _unitLevel);

			_resource = new SceneModel(CreateResource(parent));
			_previousTask = _unitGroup.Task;

			UpdateTaskView();

			_resource.UnitResource.Position = _targetPosition;
			_resource.UnitResource.Rotation = _targetRotation;

			if (_isSelected)
				SetSelectionResource();

			InitModelColor();
			// Starts the model's current state at a random normalized time between 0 and 1.
			SetRandomPhase();
		}

		#endregion
		#region Properties

		internal UnitAnimationStates CurrentAnimationState
		{
			get { return _currentAnimation; }
		}
		internal Transform RootTransform
		{
			get { return _resource.RootTransform; }
		}
		internal bool IsSelected
		{
			get { return _isSelected; }
			set { _isSelected = value; }
		}
		/// <summary>
		/// True while the last seen task is a merge or attack, while Walk or Marge plays, or while
		/// Die is under 99 percent through; UpdateResourceType will not swap the model then.
		/// </summary>
		internal bool DisposeLocked
		{
			get
			{
				if (_previousTask != null)
					if (_previousTask.Type == UnitTaskTypeId.Marge ||
						_previousTask.Type == UnitTaskTypeId.Attack)
						return true;

				if (_currentAnimation == UnitAnimationStates.Walk)
					return true;

				if (_currentAnimation == UnitAnimationStates.Marge)
					return true;

				if (_currentAnimation == UnitAnimationStates.Die && _currentAnimationPhase < 0.99f)
					return true;

				return false;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// Moves the model opposite to the displacement in world space; a displacement of (1,0,0)
		/// shifts it by (-1,0,0).
		/// </summary>
		internal void ViewPositionChange(Vector3 displacement)
		{
			_resource.RootTransform.position -= displacement;
		}
		/// <summary>
		/// UpdatePosition may set the target to Walk, UpdateAnimation applies it in the same call,
		/// and UpdateTaskView then sets the targets the next call works toward.
		/// </summary>
		internal void Update()
		{
			UpdatePosition();
			UpdateAnimation();
			UpdateTaskView();
		}
		/// <summary>
		/// UpdateResourceType may drop the selection mark; UpdateSelection runs last and recreates
		/// it when the group is still selected.
		/// </summary>
		internal void UpdateResource()
		{
			UpdateResourceType();
			UpdateTaskView();
			UpdateSelection();
		}

		#endregion
		#region Dispose

		public void Dispose()
		{
			if (!_isDisposed)
			{
				// Resets the type fields to their defaults; child resources are freed before the
				// model they are parented under.
				SetResourceDefoultState();

				if (_selectionResource != null)
				{
					_selectionResource.Dispose();
					_selectionResource = null;
				}

				if (_battleDustResource != null)
				{
					_battleDustResource.Dispose();
					_battleDustResource = null;
				}

				_gameInfo = null;
				_gameResources = null;

				_unitGroup = null;
				_previousTask = null;

				_resource.Dispose();
			}
			// Set even on repeat calls, which change nothing else.
			_isDisposed = true;
		}

		#endregion
		#region Update

		/// <summary>
		/// Reads the real Animator state first; battle dust exists exactly while Fight is current.
		/// A refused transition, such as Die from Idle, is retried on the next call. A successful
		/// one assumes the target state with phase 0 until the Animator is read again.
		/// </summary>
		private void UpdateAnimation()
		{
			_currentAnimation = GetCurrentAnimation(out _currentAnimationPhase);

			if (_currentAnimation == UnitAnimationStates.Fight)
			{
				if (_battleDustResource == null)
					SetBattleDustResource();
			}
			else if (_battleDustResource != null)
			{
				_battleDustResource.Dispose();
				_battleDustResource = null;
			}

			if (_currentAnimation != _targetAnimation)
				if (SetAnimation(_targetAnimation))
				{
					_currentAnimationPhase = 0;
					_currentAnimation = _targetAnimation;
				}
		}
		/// <summary>
		/// Compares the wanted flag with whether a mark exists. Selecting the player's own group
		/// also plays the rear animation, but only from idle.
		/// </summary>
		private void UpdateSelection()
		{
			bool isSelected = _selectionResource != null;

			if (_isSelected != isSelected)
			{
				if (_isSelected)
				{
					SetSelectionResource();

					if (_unitGroup.UserId == _gameInfo.Player.Id)
						SetRear(_currentAnimation);
				}
				else
				{
					_selectionResource.Dispose();
					_selectionResource = null;
				}
			}
		}
		/// <summary>
		/// Uses the unit type when one is set, otherwise the hero type. The scale is the inverse of
		/// the model root's x scale: a root scale of 2 gives the mark 0.5.
		/// </summary>
		private void SetSelectionResource()
		{
			int typeId;

			if (_unitTypeId != UnitTypeId.None)
				typeId = _gameResources.GetUnitSelctionMarkTypeId(_unitTypeId);
			else
				typeId = _gameResources.GetUnitSelctionMarkTypeId(_heroTypeId);

			_selectionResource = _gameResources.GetResource(typeId);
			_selectionResource.RootTransform.SetParent(_resource.RootTransform, false);
			_selectionResource.Scale = Vector3.one * (1 / _resource.RootTransform.localScale.x);
		}
		private void SetBattleDustResource()
		{
			int typeId;

			// Local offset for the dust: 0.03 on z by default, zero for SpiderBrood and 0.15 for
			// heroes.
			var position = new Vector3(0, 0, 0.03f);

			if (_unitTypeId != UnitTypeId.None)
			{
				typeId = _gameResources.GetBattleDustTypeId(_unitTypeId);

				if (_unitTypeId == UnitTypeId.SpiderBrood)
					position = Vector3.zero;
			}
			else
			{
				typeId = _gameResources.GetBattleDustTypeId(_heroTypeId);
				position = new Vector3(0, 0, 0.15f);
			}

			_battleDustResource = _gameResources.GetResource(typeId);
			_battleDustResource.RootTransform.SetParent(_resource.RootTransform, false);
			_battleDustResource.Position = position;
		}

		#region Update resource type

		/// <summary>
		/// Skipped for empty groups and while DisposeLocked holds. If the type, hero, level or
		/// owner color differs, the model is rebuilt at the same parent, position and rotation. Its
		/// child resources go first, and its Animator parameters are reset before disposal.
		/// </summary>
		private void UpdateResourceType()
		{
			if (_unitGroup.Count == 0)
				return;

			if (DisposeLocked)
				return;

			UnitTypeId unitTypeId;
			HeroTypeId heroTypeId;
			int unitLevel;

			GetResourceTypes(out unitTypeId, out heroTypeId, out unitLevel);

			// Compared with the color stored by InitModelColor, so a change in the owner's
			// relation also triggers a rebuild.
			Color color = _gameResources.GetUserColor(_gameInfo.Users.GetRelation(_unitGroup.UserId));

			if (unitTypeId != _unitTypeId || heroTypeId != _heroTypeId || unitLevel != _unitLevel || color != _currentResourceColor)
			{
				_unitTypeId = unitTypeId;
				_heroTypeId = heroTypeId;
				_unitLevel = unitLevel;

				Transform parent = _resource.UnitResource.ParentTransform;
				Vector3 position = _resource.UnitResource.Position;
				Quaternion rotation = _resource.UnitResource.Rotation;

				if (_selectionResource != null)
				{
					_selectionResource.Dispose();
					_selectionResource = null;
				}

				if (_battleDustResource != null)
				{
					_battleDustResource.Dispose();
					_battleDustResource = null;
				}

				ResetAllAnimation();
				_resource.Dispose();

				_resource = new SceneModel(CreateResource(parent));
				_resource.UnitResource.Position = position;
				_resource.UnitResource.Rotation = rotation;

				InitModelColor();
			}
		}

		#endregion

		#region Update position

		/// <summary>
		/// Acts only while Idle or Walk. Away from the target, the model first faces the direction
		/// of travel, then moves once within 10 degrees of it. At the target, it turns toward the
		/// target rotation, and when that is within 10 degrees it snaps and restores the last
		/// non-walk target.
		/// </summary>
		private void UpdatePosition()
		{
			Vector3 currentPosition = _resource.UnitResource.Position;
			float currentRotationY = _resource.UnitResource.Rotation.eulerAngles.y;
			float deltaTime = Time.deltaTime;

			float targetRotationY = _targetRotation.eulerAngles.y;

			if (_targetAnimation != UnitAnimationStates.Walk)
				_minorTargetAnimation = _targetAnimation;

			if (_currentAnimation == UnitAnimationStates.Idle ||
				_currentAnimation == UnitAnimationStates.Walk)
			{
				if (_targetPosition != currentPosition)
				{
					Quaternion centerRotation;
					// While off target, the desired heading becomes the direction to the target
					// and replaces the target rotation.
					if (UnitGroupViewHelper.GetTargetRotation(currentPosition, _targetPosition, out centerRotation))
						targetRotationY = centerRotation.eulerAngles.y;

					if (Mathf.Abs(UnitRotationHelper.ClampAngle(targetRotationY - currentRotationY)) < 10)
					{
						Vector3 point = _targetPosition - currentPosition;
						// Speed is 0.75 units per second, capped by the remaining distance: with
						// deltaTime 0.02 the step is 0.015, but only 0.01 when 0.01 remains.
						float deltaMove = Mathf.Min(deltaTime * 0.75f, point.magnitude);

						_resource.UnitResource.Rotation = Quaternion.Euler(0, targetRotationY, 0);
						_resource.UnitResource.Position += point.normalized * deltaMove;
						_targetAnimation = UnitAnimationStates.Walk;

						return;
					}
				}

				// Turning in place also counts as Walk. An angle of exactly 10 fails both checks
				// and falls through to the snap below.
				if (Mathf.Abs(UnitRotationHelper.ClampAngle(targetRotationY - currentRotationY)) > 10)
				{
					float rotate = UnitRotationHelper.GetNextRotation(currentRotationY, targetRotationY, 180, deltaTime);

					_resource.UnitResource.Rotation = Quaternion.Euler(0, rotate, 0);
					_targetAnimation = UnitAnimationStates.Walk;
					return;
				}

				_resource.UnitResource.Rotation = Quaternion.Euler(0, targetRotationY, 0);
				_targetAnimation = _minorTargetAnimation;
			}
		}

		#endregion
		#region Update task view

		/// <summary>
		/// For an empty group, a merge sends the model to the target group's tile and an attack
		/// plays Die. The task is then cleared, so later calls keep those targets. A Route task is
		/// shown only when it is a UnitRoute.
		/// </summary>
		private void UpdateTaskView()
		{
			if(_unitGroup.Count == 0)
			{
				if (_previousTask != null &&  _previousTask.Type == UnitTaskTypeId.Marge)
					_targetPosition = UnitGroupViewHelper.GetTileLocalPosition(_previousTask.TargetGroup.Position, _resource.UnitResource.ParentTransform, _pivotTileId);
				else if (_previousTask != null && _previousTask.Type == UnitTaskTypeId.Attack)
					_targetAnimation = UnitAnimationStates.Die;
				_previousTask = null;
				return;
			}

			if (_previousTask == null)
				UpdateIdleView();
			else if (_previousTask.Type == UnitTaskTypeId.Capture)
				 UpdateCaptureView();
			else if (_previousTask.Type == UnitTaskTypeId.Marge)
				UpdateMargeView(_previousTask as UnitMerge);
			else if (_previousTask.Type == UnitTaskTypeId.Route)
			{
				if(_previousTask is UnitRoute)
					UpdateMoveView(_previousTask as UnitRoute);
			}
			else if (_previousTask.Type == UnitTaskTypeId.Attack)
				UpdateAttackView(_previousTask as UnitBattle);

			_previousTask = _unitGroup.Task;
		}
		/// <summary>
		/// Back to the tile center; the rotation target is kept.
		/// </summary>
		private void UpdateIdleView()
		{
			_targetPosition = _defoultPosition;
			_targetAnimation = UnitAnimationStates.Idle;
		}
		private void UpdateCaptureView()
		{
			_targetPosition = _defoultPosition;
			_targetRotation = _defoultRotation;
			_targetAnimation = UnitAnimationStates.Capture;
		}
		/// <summary>
		/// When this group is task.Group, it faces the target group and idles. Otherwise it faces
		/// task.Position while unfinished and plays the merge animation once finished.
		/// </summary>
		private void UpdateMargeView(UnitMerge task)
		{
			IUnityResource unitModel = _resource.UnitResource;
			Transform parent = unitModel.ParentTransform;
			_targetPosition = _defoultPosition;

			if (task.Group == _unitGroup)
			{
				Quaternion rotation;
				if (UnitGroupViewHelper.GetTargetRotation(unitModel.Position, task.TargetGroup.Position, parent, _pivotTileId, out rotation))
					_targetRotation = rotation;

				_targetAnimation = UnitAnimationStates.Idle;
			}
			else
			{
				Quaternion tileRotation;
				if (!task.IsFinished)
					if (UnitGroupViewHelper.GetTargetRotation(unitModel.Position, task.Position, parent, _pivotTileId, out tileRotation))
						_targetRotation = tileRotation;

				if (task.IsFinished)
				{
					_targetAnimation = UnitAnimationStates.Marge;
				}
				else
				{
					_targetAnimation = UnitAnimationStates.Idle;
				}
			}
		}
		/// <summary>
		/// Faces the next tile unless already at the end tile. The target stays Idle; the walk
		/// itself comes from UpdatePosition's turning.
		/// </summary>
		private void UpdateMoveView(UnitRoute task)
		{
			IUnityResource unitModel = _resource.UnitResource;
			Transform parent = unitModel.ParentTransform;
			_targetPosition = _defoultPosition;

			Quaternion rotation;
			if (task.EndTile != task.CurrentTile)
				if (UnitGroupViewHelper.GetTargetRotation(unitModel.Position, task.NextTile, parent, _pivotTileId, out rotation))
					_targetRotation = rotation;

			_targetAnimation = UnitAnimationStates.Idle;
		}
		/// <summary>
		/// Position and facing depend on whether this group is task.Group and whether preparation
		/// has ended. A completed battle gives the winning side Win and the other Die; any other
		/// finished status idles.
		/// </summary>
		private void UpdateAttackView(UnitBattle task)
		{
			var isStatOwner = task.Group == _unitGroup;
			var isPreparationEnded = task.PreparationEnded;
			var isAttackerVictory = task.ResultStatus == BattleResultStatusId.VictoryAttacker;

			_targetPosition = UnitGroupViewHelper.GetAttackPosition(task.Position, task.DefenderPosition, isStatOwner, isPreparationEnded, _pivotTileId);

			Quaternion rotation;
			if (UnitGroupViewHelper.GetAttackRotation(task.Position, task.DefenderPosition, isStatOwner, _pivotTileId, out rotation))
				_targetRotation = rotation;

			if (task.IsFinished)
			{
				if (task.Status == TaskStatusId.Completed)
				{
					if (isStatOwner)
						_targetAnimation = isAttackerVictory ? UnitAnimationStates.Win : UnitAnimationStates.Die;
					else
						_targetAnimation = isAttackerVictory ? UnitAnimationStates.Die : UnitAnimationStates.Win;
				}
				else
					_targetAnimation = UnitAnimationStates.Idle;
			}
			else if (isPreparationEnded)
				_targetAnimation = UnitAnimationStates.Fight;
			else
				_targetAnimation = UnitAnimationStates.Idle;
		}

		#endregion
		#region Animation

		/// <summary>
		/// Clears every bool and restarts idle at a random point, so the old Animator is left in a
		/// known state.
		/// </summary>
		private void ResetAllAnimation()
		{
			_resource.UnitAnimator.SetBool("Moved", false);
			_resource.UnitAnimator.SetBool("Capture", false);
			_resource.UnitAnimator.SetBool("Fight", false);
			_resource.UnitAnimator.Play("idle", 0, UnityEngine.Random.Range(0f, 1f));
		}
		/// <summary>
		/// Reads layer 0 by state name. Rear reports as Idle, and unknown states also count as
		/// Idle.
		/// </summary>
		private UnitAnimationStates GetCurrentAnimation(out float animationPhase)
		{
			animationPhase = 1;
			AnimatorStateInfo stateInfo = _resource.UnitAnimator.GetCurrentAnimatorStateInfo(0);

			if (stateInfo.IsName("death"))
			{
				animationPhase = stateInfo.normalizedTime;
				return UnitAnimationStates.Die;
			}

			if (stateInfo.IsName("walk"))
				return UnitAnimationStates.Walk;

			if (stateInfo.IsName("victory"))
			{
				animationPhase = stateInfo.normalizedTime;
				return UnitAnimationStates.Win;
			}

			if (stateInfo.IsName("fight"))
				return UnitAnimationStates.Fight;

			if (stateInfo.IsName("capturre"))
				return UnitAnimationStates.Capture;

			if (stateInfo.IsName("rear"))
			{
				animationPhase = stateInfo.normalizedTime;
				return UnitAnimationStates.Idle;
			}

			if (stateInfo.IsName("marge"))
				return UnitAnimationStates.Marge;

			return UnitAnimationStates.Idle;
		}

		/// <summary>
		/// Each setter returns false when the move is not allowed from the current state, leaving
		/// UpdateAnimation to retry.
		/// </summary>
		private bool SetAnimation(UnitAnimationStates targetAnimation)
		{
			switch (targetAnimation)
			{
				case UnitAnimationStates.Idle: return SetIdle(_currentAnimation);
				case UnitAnimationStates.Walk: return SetWalk(_currentAnimation);
				case UnitAnimationStates.Fight: return SetFight(_currentAnimation);
				case UnitAnimationStates.Capture: return SetCapture(_currentAnimation);
				case UnitAnimationStates.Die: return SetDie(_currentAnimation);
				case UnitAnimationStates.Win: return SetWin(_currentAnimation);
				case UnitAnimationStates.Rear: return SetRear(_currentAnimation);
				case UnitAnimationStates.Marge: return SetMarge(_currentAnimation);
				default: return false;
			}
		}
		/// <summary>
		/// Merge and rear are triggers accepted only from Idle.
		/// </summary>
		private bool SetMarge(UnitAnimationStates currentAnimation)
		{
			if (currentAnimation == UnitAnimationStates.Idle)
			{
				_resource.UnitAnimator.SetTrigger("Marge");
				return true;
			}

			return false;
		}
		private bool SetRear(UnitAnimationStates currentAnimation)
		{
			if (currentAnimation == UnitAnimationStates.Idle)
			{
				_resource.UnitAnimator.SetTrigger("SelectionChange");
				return true;
			}

			return false;
		}
		/// <summary>
		/// Win and Die are triggers accepted only from Fight.
		/// </summary>
		private bool SetWin(UnitAnimationStates currentAnimation)
		{
			if (currentAnimation == UnitAnimationStates.Fight)
			{
				_resource.UnitAnimator.SetTrigger("Win");
				return true;
			}

			return false;
		}
		private bool SetDie(UnitAnimationStates currentAnimation)
		{
			if (currentAnimation == UnitAnimationStates.Fight)
			{
				_resource.UnitAnimator.SetTrigger("Loose");
				return true;
			}

			return false;
		}
		/// <summary>
		/// Clears Moved or Fight first so Capture can start as if from idle.
		/// </summary>
		private bool SetCapture(UnitAnimationStates currentAnimation)
		{
			if (currentAnimation == UnitAnimationStates.Walk)
			{
				_resource.UnitAnimator.SetBool("Moved", false);
				currentAnimation = UnitAnimationStates.Idle;
			}
			else if (currentAnimation == UnitAnimationStates.Fight)
			{
				_resource.UnitAnimator.SetBool("Fight", false);
				currentAnimation = UnitAnimationStates.Idle;
			}

			if (currentAnimation == UnitAnimationStates.Idle)
			{
				_resource.UnitAnimator.SetBool("Capture", true);
				return true;
			}

			return false;
		}
		/// <summary>
		/// Clears Moved or Capture first so Fight can start as if from idle.
		/// </summary>
		private bool SetFight(UnitAnimationStates currentAnimation)
		{
			if (currentAnimation == UnitAnimationStates.Walk)
			{
				_resource.UnitAnimator.SetBool("Moved", false);
				currentAnimation = UnitAnimationStates.Idle;
			}
			else if (currentAnimation == UnitAnimationStates.Capture)
			{
				_resource.UnitAnimator.SetBool("Capture", false);
				currentAnimation = UnitAnimationStates.Idle;
			}

			if (currentAnimation == UnitAnimationStates.Idle)
			{
				_resource.UnitAnimator.SetBool("Fight", true);
				return true;
			}

			return false;
		}
		/// <summary>
		/// Walk is accepted only from Walk or Idle.
		/// </summary>
		private bool SetWalk(UnitAnimationStates currentAnimation)
		{
			if (currentAnimation == UnitAnimationStates.Walk || currentAnimation == UnitAnimationStates.Idle)
			{
				_resource.UnitAnimator.SetBool("Moved", true);
				return true;
			}

			return false;
		}
		/// <summary>
		/// Refused after Die, Win or Marge, so those final states stick. Otherwise it clears the
		/// bool of the state being left.
		/// </summary>
		private bool SetIdle(UnitAnimationStates currentAnimation)
		{
			if (currentAnimation == UnitAnimationStates.Die || currentAnimation == UnitAnimationStates.Win || currentAnimation == UnitAnimationStates.Marge)
				return false;

			if (currentAnimation == UnitAnimationStates.Walk)
				_resource.UnitAnimator.SetBool("Moved", false);

			if (currentAnimation == UnitAnimationStates.Capture)
				_resource.UnitAnimator.SetBool("Capture", false);

			if (currentAnimation == UnitAnimationStates.Fight)
				_resource.UnitAnimator.SetBool("Fight", false);

			return true;
		}
		private void SetRandomPhase()
		{
			int stateHash = _resource.UnitAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
			_resource.UnitAnimator.Play(stateHash, 0, UnityEngine.Random.Range(0f, 1f));
		}
		/// <summary>
		/// Unity's normalizedTime counts loops in its integer part, so a looping state can return
		/// values above 1.
		/// </summary>
		private float GetAnimationPhase()
		{
			return _resource.UnitAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}

		#endregion

		#region Create resource

		/// <summary>
		/// Picks the resource from unit type and level, or from the hero type. It parents without
		/// keeping world position and resets _currentAnimation, since a new Animator starts in its
		/// default state. On an exception it logs the type and level and returns null.
		/// </summary>
		private IUnityResource CreateResource(Transform parent)
		{
			try
			{
				int resourceType = _unitTypeId != UnitTypeId.None
					? _gameResources.GetUnitTypeId(_unitTypeId, _unitLevel, true)
					: _gameResources.GetUnitTypeId(_heroTypeId, true);

				IUnityResource resource = _gameResources.GetResource(resourceType);
				resource.RootTransform.SetParent(parent, false);
				resource.Rotation = Quaternion.Euler(0, 180, 0);
				_currentAnimation = UnitAnimationStates.Idle;

				return resource;
			}
			catch
			{
				Debug.LogError(string.Format("{0} {1}", _unitTypeId, _unitLevel));
			}
			return null;
		}
		/// <summary>
		/// Restores the same type defaults the fields start with.
		/// </summary>
		private void SetResourceDefoultState()
		{
			_currentAnimation = UnitAnimationStates.Idle;
			_unitTypeId = UnitTypeId.Swordsman;
			_unitLevel = 1;
			_heroTypeId = HeroTypeId.None;
		}
		/// <summary>
		/// Stores the color so UpdateResourceType can detect a change.
		/// </summary>
		private void InitModelColor()
		{
			UserRelationTypeId relation = _gameInfo.Users.GetRelation(_unitGroup.UserId);
			Color userColor = _gameResources.GetUserColor(relation);
			_currentResourceColor = userColor;

			UnitResourceHelper.UnitResourceColorization(_resource.UnitResource, userColor, _heroTypeId, _unitTypeId, true);
		}
		/// <summary>
		/// A hero takes priority and leaves the unit type None. Otherwise the rules pick the unit
		/// type; its level comes from the realm, or from the group for bandits without a realm, or
		/// stays 1.
		/// </summary>
		private void GetResourceTypes(out UnitTypeId unitType, out HeroTypeId heroType, out int unitLevel)
		{
			unitType = UnitTypeId.None;
			heroType = HeroTypeId.None;
			unitLevel = 1;

			if (_unitGroup.Hero != null)
				heroType = _unitGroup.Hero.Type;

			else
			{
				unitType = _gameInfo.Rules.GetTheCoolestUnitInGroup(_realmInfo, _unitGroup);
				if (_realmInfo == null)
				{
					if (_unitGroup.IsBandits)
						unitLevel = _unitGroup.Level;
				}
				else
					unitLevel = _realmInfo.GetUnitTypeLevel(unitType);
			}
		}

		#endregion
		
		#endregion
	}
}
