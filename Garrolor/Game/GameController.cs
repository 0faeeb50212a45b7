/*
 * Abstract base for map controllers, which are substates of a map state. OnInitDependencies
 * resolves the shared map, UI and command services, and each activation sets the map's display
 * mode from the subclass. The camera orbits CameraPivot: the helpers here derive its position from
 * its rotation and a distance back along its view. Every animated camera or map offset change
 * redraws the map and the UI frames on each frame.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    // Base of the map controllers: a substate of a map state that drives its camera and views.
    public abstract class GameController : UnityAppSubstate
    {
        /// <summary>
        /// Length in seconds of the animated camera move.
        /// </summary>
        private const float _cameraAnimationTime = 0.5f;

        [SerializeField]
        private float _minimumCameraDistance = 5f;
        [SerializeField]
        private float _maximumCameraDistance = 14f;

        private bool _shadowsEnabled = true;

        protected GameInfo _gameInfo;
        protected IGameUi _gameUi;
        protected IGameCommands _gameCommands;
        protected IGarrolorMapView _map;
        protected IGarrolorMapObjectManager _mapObjectsManager;
        protected IUnitMapViewManager _unitGroupManager;
        protected IUnitTileViewManager _unitTileManager;

        protected abstract GameViewModeId DisplayMode { get; }

        protected virtual Vector3 CameraPivot
        {
            get { return Vector3.zero; }
        }

        protected Vector3 CameraPosition
        {
            get { return MainCamera.transform.localPosition; }
            set { MainCamera.transform.localPosition = value; }
        }

        protected Quaternion CameraRotation
        {
            get { return MainCamera.transform.localRotation; }
            set { MainCamera.transform.localRotation = value; }
        }

        protected float CameraDistance
        {
            get { return (CameraPosition - CameraPivot).magnitude; }
        }

        protected float MinimumCameraDistance
        {
            get { return _minimumCameraDistance; }
        }

        protected float MaximumCameraDistance
        {
            get { return _maximumCameraDistance; }
        }

        // Nothing casts shadows here; the controllers switch them off while the camera flies.
        protected bool ShadowsEnabled
        {
            get { return _shadowsEnabled; }
            set { _shadowsEnabled = value; }
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameInfo = GameInfo.Instance;
            _gameUi = ResolveDependency<IGameUi>();
            _gameCommands = ResolveDependency<IGameCommands>();
            _map = ResolveDependency<IGarrolorMapView>();
            _mapObjectsManager = ResolveDependency<IGarrolorMapObjectManager>();
            _unitGroupManager = ResolveDependency<IUnitMapViewManager>();
            _unitTileManager = ResolveDependency<IUnitTileViewManager>();
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);
            // DisplayMode comes from the subclass, so each controller switches the map to its own
            // mode when it becomes active.
            _map.DisplayMode = DisplayMode;
        }

        /// <summary>
        /// Called after every camera or map offset change so that the map view and the UI frames
        /// follow the camera.
        /// </summary>
        protected void UpdateMapView()
        {
            _map.UpdateView(MainCamera, true);
            _gameUi.UpdateFrames();
        }

        protected bool CanSwitchToTile(TileInfo tile)
        {
            return tile != null && tile.Type != TileTypeId.Void;
        }

        // Moves the camera along its view to the distance from the pivot; false when that is out of range.
        protected bool SetCameraDistance(float distance)
        {
            // With the default range of 5 to 14, a distance of 4 or 15 leaves the camera where it
            // was.
            if (distance < MinimumCameraDistance || distance > MaximumCameraDistance)
            {
                return false;
            }
            // With no rotation, the pivot at the origin and distance 10, the camera lands at (0,
            // 0, -10), looking at the pivot.
            CameraPosition = CameraPivot - CameraRotation * Vector3.forward * distance;
            return true;
        }

        // Where the screen point's ray meets the map plane.
        protected bool GetMapPlaneProjection(float screenX, float screenY, out Vector3 position)
        {
            var ray = MainCamera.ScreenPointToRay(new Vector2(screenX, screenY));
            float enter;
            // Raycast fails when the ray runs parallel to the plane or meets it behind the camera;
            // the position is then zero.
            if (_map.MapPlane.Raycast(ray, out enter))
            {
                position = ray.GetPoint(enter);
                return true;
            }
            position = default(Vector3);
            return false;
        }

        /// <summary>
        /// Unlike SetCameraDistance, this does not check the target distance against the range.
        /// </summary>
        protected IEnumerator SetCameraTransformAnimated(float distance, Quaternion rotation)
        {
            var startRotation = CameraRotation;
            var startDistance = CameraDistance;
            for (float time = 0f; time < _cameraAnimationTime; time += Time.deltaTime)
            {
                var t = time / _cameraAnimationTime;
                CameraRotation = Quaternion.Slerp(startRotation, rotation, t);
                // The position is recomputed from the blended rotation on each frame, so the
                // camera keeps facing the pivot while it turns and zooms.
                CameraPosition = CameraPivot - CameraRotation * Vector3.forward * Mathf.Lerp(startDistance, distance, t);
                UpdateMapView();
                yield return null;
            }
            // The loop ends with t still below 1, so the exact target is set once more after it.
            CameraRotation = rotation;
            CameraPosition = CameraPivot - rotation * Vector3.forward * distance;
            UpdateMapView();
        }

        protected Coroutine SetMapOffsetAnimated(Vector2 offset, float animationTime)
        {
            return StartCoroutine(MoveMapOffset(offset, animationTime));
        }

        private IEnumerator MoveMapOffset(Vector2 offset, float animationTime)
        {
            var startOffset = _map.Offset;
            // A zero or negative time skips the loop and sets the offset at once.
            for (float time = 0f; time < animationTime; time += Time.deltaTime)
            {
                var t = time / animationTime;
                _map.Offset = new Vector2(Mathf.Lerp(startOffset.x, offset.x, t), Mathf.Lerp(startOffset.y, offset.y, t));
                UpdateMapView();
                yield return null;
            }
            _map.Offset = offset;
            UpdateMapView();
        }

        protected static float ClampAngle(float angle, float min, float max)
        {
            // Wraps by one turn only: 370 becomes 10 and -400 becomes -40 before the clamp, so
            // with min -60 and max 60 they stay 10 and -40.
            if (angle < -360f)
            {
                angle += 360f;
            }
            if (angle > 360f)
            {
                angle -= 360f;
            }
            return Mathf.Clamp(angle, min, max);
        }
    }
}
