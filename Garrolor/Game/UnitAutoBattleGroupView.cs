/*
 * Shows one battle unit group as a scene object that glides toward the grid position and size of
 * its latest model. The view manager creates it, calls Initialize, then on every update calls
 * Reset with the new model followed by UpdateView. The first UpdateView loads the side-specific
 * root resource, parents the object under the units root, places it at its target and creates the
 * UI frame. Update then moves position and scale toward their targets at a fixed rate.
 * PlayDeathAnimation and Dispose set the lock flag, which the manager checks before starting a
 * death animation.
 */
using System;
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitAutoBattleGroupView : UnityGameViewBehaviour, IUnitAutoBattleGroupView
    {
        /// <summary>
        /// Owner id for a group not owned by a user; such a group's level is read from the group
        /// rather than from a user's realm.
        /// </summary>
        private const int LevelUnitOwnerId = -1;

        /// <summary>
        /// Distance per second by which Update moves both position and scale toward their targets.
        /// </summary>
        [SerializeField, Range(0, 1)] private float _animationSpeed = 0.15f;

        private UnitAutoBattleViewManager   _viewManager;
        private IGameResources              _gameResources;
        private GameInfo                    _gameInfo;
        private GridMap                     _gridMap;

        IAutoBattleSceneObjectManager   _sceneObjectsManager;
        private IUiAutoBattleUnitFrame                    _uiFrame;

        private UnitBattleGroup     _unitGroup;
        private IUnityResource      _groupViewResource;

        private Vector3     _targetPosition;
        private Vector3     _targetScale;
        /// <summary>
        /// Set once the death animation starts or the view is disposed; the manager's DisposeGroup
        /// skips the animation when it is set.
        /// </summary>
        private bool        _isLocked;

        #region Public methods

        public void Initialize(GameInfo gameInfo, IAutoBattleSceneObjectManager sceneObjectsManager, UnitAutoBattleViewManager viewManager, GridMap gridMap, IGameResources gameresources)
        {
            _viewManager = viewManager;
            _gameResources = gameresources;
            _gridMap = gridMap;
            _sceneObjectsManager = sceneObjectsManager;
            _gameInfo = gameInfo;
            _isLocked = false;
        }

        #endregion Public methods

        #region IUnitAutoBattleGroupView

        public UnitBattleGroup Model { get { return _unitGroup; } }

        /// <summary>
        /// True while Update has not reached the target; Unity's Vector3 comparison is approximate,
        /// so tiny leftovers count as arrived.
        /// </summary>
        public bool IsMoving => transform.localPosition != _targetPosition;

        public bool IsLocked => _isLocked;

        public void UpdateView()
        {
            InitializeResources();
            UpdateUiFrame();
        }

        public void Reset(UnitBattleGroup battleGroup)
        {
            Rect newPosition = battleGroup.Position;
            // Captured before the model is replaced so that a change in unit count can be
            // detected.
            int oldUnitCount = _unitGroup.Count;
            // Position comes from the rect center, scale from width and height times the grid
            // scale factors; e.g. a 2x3 rect with scales 0.1 and 0.2 gives target scale (0.2, 0.6,
            // 1).
            _targetPosition = _gridMap.GridToWorld(newPosition.center);
            _targetScale = new Vector3(newPosition.width * _gridMap.ScaleX, newPosition.height * _gridMap.ScaleY, 1);

            _unitGroup = battleGroup;
            // A changed count plays the frame's death animation, passing true only when no units
            // remain; it runs as a coroutine on this behaviour, so Dispose's StopAllCoroutines
            // ends it.
            if (_uiFrame != null && _unitGroup.Count != oldUnitCount)
            {
                StartCoroutine(_uiFrame.PlayDeathAnimation(_unitGroup.Count == 0));
            }
        }

        public void TakeHit()
        {
            // Left-side groups shift by +0.005 in x and right-side groups by -0.005; since the
            // position no longer equals the target, Update glides it back afterwards.
            float hitMultiplier = Model.IsLeftSide ? -1 : 1;
            Vector3 hitOffSet = new Vector3(0.005f, 0, 0);
            transform.localPosition -= hitOffSet * hitMultiplier;
        }

        public IEnumerator PlayDeathAnimation(bool isAllUnitsDead)
        {
            // Locked first so the manager will not start a second death animation for this view.
            _isLocked = true;

            if (transform != null)
            {
                // Collapses x and y scale to zero at once and keeps z; because the target is set
                // to the same value, Update has no scale change left to animate.
                _targetScale = new Vector3(0, 0, transform.localScale.z);
                transform.localScale = _targetScale;
            }

            if (_uiFrame != null)
            {
                // Waits for the frame's own death animation; with no frame the coroutine ends
                // right after the collapse.
                yield return _uiFrame.PlayDeathAnimation(isAllUnitsDead);
            }
        }

        #endregion IUnitAutoBattleGroupView

        #region Unity callbacks

        private void Update()
        {
            // Each frame moves at most deltaTime * _animationSpeed, clamped to the remaining
            // distance so the move lands exactly on the target; at speed 0.15 and 60 fps the step
            // is 0.0025, so a gap of 0.01 closes in four frames.
            var position = transform.localPosition;
            var scale = transform.localScale;
            var deltaTime = Time.deltaTime;
            if (position != _targetPosition)
            {
                var posOffset = (_targetPosition - position);
                var posDelta = Mathf.Min(deltaTime * _animationSpeed, posOffset.magnitude);
                transform.localPosition += posOffset.normalized * posDelta;

                // The frame follows this transform, so it is refreshed only on frames where the
                // position changes.
                if (_uiFrame != null)
                {
                    _uiFrame.UpdateFrame();
                }
            }
            
            // Scale uses the same rate and clamp but does not refresh the frame.
            if (scale != _targetScale)
            {
                var scaleOffset = (_targetScale - scale);
                var scaleDelta = Mathf.Min(deltaTime * _animationSpeed, scaleOffset.magnitude);
                transform.localScale += scaleOffset.normalized * scaleDelta;
            }
        }

        #endregion Unity callbacks

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // _viewManager acts as a guard, so the release, coroutine stop and object destruction
            // happen only once; the manager removes this view from its map by the model's id.
            if (_viewManager != null)
            {
                StopAllCoroutines();
                _viewManager.ReleaseView(this);
                _viewManager = null;
                Destroy(gameObject);
            }

            if (_groupViewResource != null)
            {
                _groupViewResource.Dispose();
            }

            if (_uiFrame != null)
            {
                _uiFrame.Dispose();
                _uiFrame = null;
            }

            // Leaves the view locked so that a pending DisposeGroup will not animate it.
            _isLocked = true;
        }

        #endregion IDisposable

        private void InitializeResources()
        {
            // The body runs only on the first UpdateView, because the loaded resource is then kept
            // in _groupViewResource.
            if (_groupViewResource == null)
            {
                // The resource is picked by side, then mapped to a resource id through the game
                // resources.
                ObjectTypeId objectTypeId = _unitGroup.IsLeftSide ? ObjectTypeId.LeftSideUnitGroupRootView : ObjectTypeId.RightSideUnitGroupRootView;
                int resourceTypeId = _gameResources.GetObjectTypeId(objectTypeId);
                _groupViewResource = _gameResources.GetResource(resourceTypeId);
                _groupViewResource.RootTransform.SetParent(transform, false);
                _groupViewResource.Position = Vector3.zero;

                // Parenting with worldPositionStays false keeps the local values, which are then
                // set straight to the targets, so the group first appears in place with z set to
                // 0.
                transform.SetParent(_sceneObjectsManager.UnitsRoot, false);
                transform.localScale = _targetScale;
                transform.localPosition = new Vector3(_targetPosition.x, _targetPosition.y);
            }
        }

        private void UpdateUiFrame()
        {
            if (_uiFrame == null)
            {
                // The frame is created once and anchored to this transform; later calls only
                // refresh its content.
                _uiFrame = _sceneObjectsManager.CreateUnitFrame(transform, _unitGroup.IsLeftSide);
            }

            Sprite unitPreview = null;
            bool flipX = false;

            // Heroes use a hero preview image; other units use a preview chosen by unit type and
            // level.
            if (_unitGroup.UnitType.IsHeroType)
            {
                unitPreview = _gameResources.GetHeroPreviewImage(_unitGroup.UnitType.HeroType);
            }
            else
            {
                IUserInfo ownerInfo = _gameInfo.Player;
                int ownerId = _unitGroup.UserId;
                // Level 1 is used when no owner info is found.
                int unitLevel = 1;

                UnitTypeId unitTypeId = _unitGroup.UnitType.UnitType;

                // Groups without a user owner carry their own level.
                if (ownerId == LevelUnitOwnerId)
                {
                    unitLevel = _unitGroup.Level;
                }
                else
                {
                    // The local player's info is used directly; other owners are looked up among
                    // the known users, and if the lookup yields null the level stays at 1.
                    if (ownerId != ownerInfo.Id)
                    {
                        ownerInfo = _gameInfo.Users.GetValue(ownerId);
                    }

                    if (ownerInfo != null)
                    {
                        unitLevel = ownerInfo.Realm.GetUnitTypeLevel(unitTypeId);
                    }
                }

                unitPreview = _gameResources.GetUnitPreview(unitTypeId, unitLevel);
            }

            _uiFrame.SetUserIcon(unitPreview);

            // Sets the frame art's horizontal flip: the listed unit and hero types flip on the
            // left side and all others flip on the right, so a left-side Crossbow group gets FlipX
            // true and a left-side Infantry group gets false.
            if (!_unitGroup.UnitType.IsHeroType)
            {
                switch (_unitGroup.UnitType.UnitType)
                {
                    case UnitTypeId.LongRangeOne:
                    case UnitTypeId.RangeAttack:
                    case UnitTypeId.ClosedFormation:
                    case UnitTypeId.Crossbow:
                        flipX = _unitGroup.IsLeftSide;
                        break;
                    default:
                        flipX = !_unitGroup.IsLeftSide;
                        break;
                }
            }
            else
            {
                switch (_unitGroup.UnitType.HeroType)
                {
                    case HeroTypeId.Tarahan:
                    case HeroTypeId.Rurik:
                        flipX = _unitGroup.IsLeftSide;
                        break;
                    default:
                        flipX = !_unitGroup.IsLeftSide;
                        break;
                }
            }

            _uiFrame.FlipX = flipX;
            _uiFrame.SetUnitCount(_unitGroup.Count);
            _uiFrame.SetHealth(_unitGroup.Health);
            _uiFrame.UpdateFrame();
        }
    }
}
