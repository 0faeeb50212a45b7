/*
 * Shows one tile up close and lets the user orbit, switch or leave it. OnPush reads the tile view
 * and app tools from its arguments, then wires tap, pan and pinch recognizers to their handlers. A
 * tap on another tile makes it current, raises the static selection event and flies the camera to
 * it. A pan orbits the camera around a pivot above the tile, and a pinch-in pops this state. While
 * the fly-in runs, input is off and _isFlyingAnimated is true.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using PrineFen.Game.Ui;
using PrineFen.Garrolor.GameLogic;
using PrineFen.Garrolor.Unity;
using PrineFen.Garrolor.GameViews;
using UnityEngine;

namespace Garrolor.Game
{
    public class GameTileControllerBase : GameController
    {
        /// <summary>
        /// Camera distance from the pivot, restored whenever a non-null tile becomes current.
        /// </summary>
        private const float _defaultCameraDistance = 3.4f;
        private const float _minCameraDistance = 1.6f;
        private const float _doubleClickTime = 0.25f;

        protected IGameAppTools _gameAppTools;
        private ITapGestureRecognizer _tapRecognizer;
        private IPanGestureRecognizer _panRecognizer;
        private IPinchGestureRecognizer _pinchRecognizer;
        private float _rotateX;
        private float _rotateY;

        private IGarrolorTileView _tileView;
        protected bool _isFlyingAnimated;
        /// <summary>
        /// Only the pitch and roll are used as targets; ResetAnimated keeps the camera's current
        /// yaw.
        /// </summary>
        private readonly Vector3 _defaultCameraRotation = new Vector3(35, 0, 0);
        private float _currentCameraDistance = _defaultCameraDistance;

        /// <summary>
        /// Editor-set pitch limits in degrees for the orbit, applied through ClampAngle in
        /// ProcessRotation.
        /// </summary>
        [SerializeField]
        [Range(5, 85)]
        private float _minimumRotateY = 30;
        [SerializeField]
        [Range(5, 85)]
        private float _maximumRotateY = 75;

        /// <summary>
        /// Static, so handlers subscribe once for every instance; it is raised only from
        /// ProcessTap.
        /// </summary>
        public static event Action<TileInfo> SelectTileEvent
        {
            add { _selectTileEvent += value; }
            remove { _selectTileEvent -= value; }
        }

        private static event Action<TileInfo> _selectTileEvent;

        public IGarrolorTileView Tile
        {
            get { return _tileView; }
            set
            {
                // Assigning the current tile again skips the map update and the distance reset.
                if(value != _tileView)
                {
                    _map.ActiveView = value;
                    _tileView = value;
                    OnTileChanged();
                }
            }
        }

        protected override Vector3 CameraPivot
        {
            get
            {
                if(_tileView != null)
                {
                    // The pivot sits on the x=0, z=0 axis at the tile's top; a tile at y 0.5 with
                    // bounds height 1 gives (0, 1.5, 0).
                    return new Vector3(0, _tileView.Position.y + _tileView.LocalBounds.size.y, 0);
                }
                return base.CameraPivot;
            }
        }

        protected override GameViewModeId DisplayMode
        {
            get { return GameViewModeId.Normal; }
        }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);

            // Argument order does not matter; a later match overwrites an earlier one, and Tile
            // goes through the property so the map's active view follows.
            foreach(var arg in args)
            {
                if(arg is IGarrolorTileView)
                {
                    Tile = arg as IGarrolorTileView;
                } else if (arg is IGameAppTools) {
                    _gameAppTools = arg as IGameAppTools;
                }
            }

            // Both arguments are required, and the check runs before any recognizer is created.
            if(_tileView == null || _gameAppTools == null)
            {
                throw new ArgumentException("IGarrolorView and IGameAppTools are expected as arguments");
            }

            _tapRecognizer = InputManager.CreateTapRecognizer(1);
            _tapRecognizer.Delegate = ProcessTap;

            _panRecognizer = InputManager.CreatePanRecognizer(1, 1);
            _panRecognizer.Delegate = ProcessPan;

            _pinchRecognizer = InputManager.CreatePinchRecognizer();
            _pinchRecognizer.Delegate = ProcessPinch;

            // The pan must wait for the tap to fail, so a short touch is not read as a tiny
            // rotation.
            _panRecognizer.RequireGestureRecognizerToFail(_tapRecognizer);
        }

        protected override void OnActivate(bool firstActivated)
        {
            base.OnActivate(firstActivated);
            _gameUi.TileView.Enabled = true;
            _unitGroupManager.Enabled = false;
            _unitTileManager.Enabled = true;
            // Reactivation resets the distance for the current tile as well.
            OnTileChanged();

            // The fly-in runs only on the first activation; later activations keep the camera
            // where it was left.
            if(firstActivated)
            {
                StartCoroutine(ResetAnimated());
            }
        }

        protected override void OnPop()
        {
            // Clearing through the property also clears the map's active view.
            Tile = null;
            _gameUi.Compass.Hide();
            base.OnPop();
        }

        private void OnTileChanged()
        {
            if(Tile != null)
            {
                _currentCameraDistance = _defaultCameraDistance;
            }
        }

        private IEnumerator ResetAnimated()
        {
            _isFlyingAnimated = true;
            _gameUi.SubtileView.Visible = false;
            var cameraTransform = MainCamera.transform;
            // For example, a camera at yaw 120 targets (35, 120, 0).
            var targetRotation = Quaternion.Euler(_defaultCameraRotation.x, cameraTransform.localEulerAngles.y, _defaultCameraRotation.z);
            var targetPosition = cameraTransform.localPosition + (_tileView.WorldPosition - cameraTransform.position);
            // With an unparented camera at (4, 10, -2) and the tile at (6, 0, 3), targetPosition
            // is (6, 0, 3); the camera moves to (-2, 10, -5) and the map offset shifts by (6, 3).
            cameraTransform.localPosition -= new Vector3(targetPosition.x, 0, targetPosition.z);
            _map.Offset -= new Vector2(targetPosition.x, targetPosition.z);

            // Input stays disabled until the animation ends, so gestures cannot move the camera
            // mid-flight.
            InputManager.Enabled = false;
            yield return SetCameraTransformAnimated(_defaultCameraDistance, targetRotation);
            ShadowsEnabled = true;
            InputManager.Enabled = true;
            _isFlyingAnimated = false;
        }

        private void ProcessTap(IGestureRecognizer recognizer)
        {
            var touchInfo = recognizer.TouchInfo;

            var ray = MainCamera.ScreenPointToRay(new Vector2(touchInfo.CenterPoint.X, touchInfo.CenterPoint.Y));

            IGarrolorTileView tile;
            // A tap on empty space or on the current tile does nothing.
            if(_map.Raycast(ray, out tile) && tile != _tileView)
            {
                var tileInfo = tile.Model;
                if(CanSwitchToTile(tileInfo))
                {
                    Tile = tile;
                    // The event is null when nothing is subscribed.
                    if(_selectTileEvent != null)
                    {
                        _selectTileEvent(tileInfo);
                    }
                    StartCoroutine(ResetAnimated());
                }
            }
        }

        private void ProcessPan(IGestureRecognizer gestureRecognizer)
        {
            ProcessRotation(gestureRecognizer);
        }

        private void ProcessPinch(IGestureRecognizer gestureRecognizer)
        {
            var recognizer = gestureRecognizer as IPinchGestureRecognizer;
            var touchInfo = gestureRecognizer.TouchInfo;
            // A pinch acts only after its begin phase; a scale of 0.8 pops the state, while 1.2 is
            // ignored.
            if(recognizer != null && touchInfo.Phase != GesturePhaseId.Begin)
            {
                if(recognizer.Scale < 1.0f)
                {
                    StateManager.PopState();
                }
            }
        }

        private void UpdateCameraPosition()
        {
            // The camera sits the current distance behind the pivot along its own facing; an
            // unrotated camera at distance 3.4 with pivot (0, 1.5, 0) lands at (0, 1.5, -3.4).
            MainCamera.transform.localPosition = MainCamera.transform.localRotation*new Vector3(0, 0, -_currentCameraDistance) + CameraPivot;
            _gameUi.UpdateFrames();
        }

        private void ProcessRotation(IGestureRecognizer gestureRecognizer)
        {
            var touchInfo = gestureRecognizer.TouchInfo;

            var transform = MainCamera.transform;
            if(touchInfo.Phase == GesturePhaseId.Begin)
            {
                // The angles are seeded from the camera's current orientation so a drag continues
                // smoothly; _rotateX holds yaw and _rotateY holds pitch.
                Vector3 rotation = transform.localEulerAngles;
                _rotateX = rotation.y;
                _rotateY = rotation.x;
                _gameUi.Compass.Show();
            }
            else if(touchInfo.Phase == GesturePhaseId.Change)
            {
                var touch = touchInfo.CenterPoint;
                if((touch.X != touch.LastX) || (touch.Y != touch.LastY))
                {
                    // A full screen-width drag turns 360 degrees of yaw; on a 1080-pixel screen,
                    // 54 pixels gives 18 degrees. A full-height drag gives 90 degrees of pitch,
                    // with the sign inverted.
                    _rotateX += (touch.X - touch.LastX) * (360.0f / Screen.width);
                    _rotateY -= (touch.Y - touch.LastY) * (90.0f / Screen.height);
                    _rotateY = ClampAngle(_rotateY, _minimumRotateY, _maximumRotateY);
                    var rotation = Quaternion.Euler(_rotateY, _rotateX, 0);
                    transform.localRotation = rotation;
                    // The compass receives the negated yaw.
                    _gameUi.Compass.SetRotation(-rotation.eulerAngles.y);
                    UpdateCameraPosition();
                }
            } else if(touchInfo.Phase == GesturePhaseId.End)
            {
                _gameUi.Compass.Hide();
            }
        }
    }
}
