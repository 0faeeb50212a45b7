/*
 * Handles touch and mouse input for a 3D map view. Taps pick a map object first and a tile second.
 * One-finger pans and pinches slide the map offset through ProcessScroll so the map follows the
 * gesture center. When the settings allow rotation, pinches also orbit the camera around the map
 * point at screen center. OnPush creates and wires the recognizers. Pinch state (starting
 * distance, touch positions, rotate or scale mode) is set at gesture Began and read by later
 * phases. The camera distance is saved on deactivate and animated back on later activations.
 */
using UnityEngine;
using System.Collections;
using PrineFen.Foundation;

namespace Garrolor.Game
{
	public class GameMapControllerBase : GameController, IMvcViewController<IGarrolorMapView>
	{
		/// <summary>
		/// Used by SetDefaultCameraPosition and as the starting value of _lastCameraDistance.
		/// </summary>
		private const float _defaultCameraDistance = 8f;

		[SerializeField]
		private Vector3 _defaultCameraRotation = new Vector3(30, 0, 0);

		/// <summary>
		/// Distance that ResetAnimated returns to; OnDeactivate stores it clamped to the allowed
		/// range.
		/// </summary>
		private float _lastCameraDistance = _defaultCameraDistance;
		/// <summary>
		/// Distance in touch coordinates that either touch must move from its start before a
		/// rotating pinch commits to rotating or scaling.
		/// </summary>
		private const float _scaleRotateTreshold = 10;
		/// <summary>
		/// Compared with the recognizer's Angle, the same value later passed to RotateAround as
		/// degrees.
		/// </summary>
		private const float _rotationTreshold = 1.24f;
		/// <summary>
		/// Map-plane pan deltas inside this band on both x and z are ignored, so tiny jitter does
		/// not trigger a view update.
		/// </summary>
		private const float _epsilon = 0.001f;

		private ITapGestureRecognizer _tapRecognizer;
		private IPanGestureRecognizer _panRecognizer;
		private IPinchGestureRecognizer _pinchRecognizer;

		/// <summary>
		/// Map-plane point under the gesture center at the previous event; ProcessScroll subtracts
		/// it to get each delta.
		/// </summary>
		private Vector3 _panPosition;
		/// <summary>
		/// Camera distance at pinch start; dividing it by the pinch Scale gives the target, e.g. 8
		/// / 2 = 4.
		/// </summary>
		private float _pinchCameraDistance;

		/// <summary>
		/// Mode flags for a rotating pinch; both are cleared at Began, and once one is set it stays
		/// set until the next Began.
		/// </summary>
		private bool _isRotating;
		private bool _isScaling;

		/// <summary>
		/// Checked only by the pan and pinch handlers, so taps still work while locked.
		/// </summary>
		private bool _isMovementLocked;

		/// <summary>
		/// Touch positions recorded at Began; DetectMove measures movement from them.
		/// </summary>
		private Vector2 _firstTouchInitialVector;
		private Vector2 _secondTouchInitialvector;
		
		protected IGameAppTools _gameAppTools;
		protected IGameSettings _gameSettings;

		/// <summary>
		/// Read by OnPush only when it is the single argument.
		/// </summary>
		public abstract class PushParams
		{
			public bool ResetCameraPosition;
			public IGameAppTools GameAppTools;
		}

		/// <summary>
		/// Passes the negated x and z of the point as the target map offset, the same convention
		/// FocuseOnTile uses with tile coordinates.
		/// </summary>
		public Coroutine FocuseOnPosition(Vector3 worldPosition, float animationTime = 0.5f)
		{
			var offset = new Vector2(worldPosition.x, worldPosition.z);
			return SetMapOffsetAnimated(-offset, animationTime);
		}

		public Coroutine FocuseOnTile(TileId tileId, float animationTime = 0.5f)
		{
			float x, y;
			_gameInfo.Map.CalcTilePosition(tileId, out x, out y);
			return SetMapOffsetAnimated(new Vector2(-x, -y), animationTime);
		}
		
		public void LockMovement()
		{
			_isMovementLocked = true;
		}
		
		public void UnlockMovement()
		{
			_isMovementLocked = false;
		}

		protected override GameViewModeId DisplayMode { get { return GameViewModeId.ThreeDimensional; } }

		public IGarrolorMapView View { get { return _map; } }

		protected override void OnPush (object[] args)
		{
			base.OnPush (args);
			// Any other argument list leaves the camera and _gameAppTools unchanged.
			if( args.Length == 1 && args[0] is PushParams )
			{
				var pushParams = args[0] as PushParams;
				if( pushParams.ResetCameraPosition )
				{
					SetDefaultCameraPosition();
				}
				_gameAppTools = pushParams.GameAppTools;
			}
			
			_tapRecognizer = InputManager.CreateTapRecognizer(1);
			_tapRecognizer.Delegate = ProcessTap;

			_panRecognizer = InputManager.CreatePanRecognizer(1, 1);
			_panRecognizer.Delegate = ProcessPan;

			_pinchRecognizer = InputManager.CreatePinchRecognizer();
			_pinchRecognizer.Delegate = ProcessPinch;

			// Pan waits for the tap recognizer to fail, so a quick tap is not also handled as the
			// start of a drag.
			_panRecognizer.RequireGestureRecognizerToFail(_tapRecognizer);
		}

		protected override void OnActivate (bool firstActivated)
		{
			base.OnActivate (firstActivated);
			// The first activation only sets up the view; later ones animate the camera back to
			// the saved distance.
			if (firstActivated)
			{
				ShadowsEnabled = false;
				UpdateMapView();
				return;
			}
			StartCoroutine(ResetAnimated());
		}

		protected override void OnDeactivate ()
		{
			// Clamped so the later reset never animates to a distance outside the allowed range.
			_lastCameraDistance = Mathf.Clamp(CameraDistance, MinimumCameraDistance, MaximumCameraDistance);
			base.OnDeactivate ();
		}

		protected override void OnInitDependencies ()
		{
			base.OnInitDependencies ();
			_gameSettings = this.ResolveDependency<IGameSettings>();
		}
		
		private IEnumerator ResetAnimated()
		{
			var currentAngles = MainCamera.transform.localEulerAngles;
			// Keeps the current yaw, so a rotation the user made survives the reset; without
			// rotation enabled, the full default rotation is used and the yaw is reset.
			var euler = Quaternion.Euler(_defaultCameraRotation.x, currentAngles.y, 0);
			// Input stays off until the animation coroutine finishes, so gestures cannot fight the
			// camera move.
			InputManager.Enabled = false;
			ShadowsEnabled = false;
			if (_gameSettings.MapViewRotationEnabled)
			{
				yield return SetCameraTransformAnimated (_lastCameraDistance, euler);
			}
			else
			{
				yield return SetCameraTransformAnimated(_lastCameraDistance, Quaternion.Euler(_defaultCameraRotation));
			}
			InputManager.Enabled = true;
		}
		
		protected virtual void OnTileTap(IGarrolorTileView tileView)
		{
		}

		protected virtual void OnMapObjectTap(IMapObject mapObject)
		{
		}
		
		protected virtual void OnTileZoom(IGarrolorTileView tileView)
		{
		}
		

		/// <summary>
		/// Map objects win over tiles; a tap that hits neither does nothing.
		/// </summary>
		private void ProcessTap(IGestureRecognizer recognizer)
		{
			var position = recognizer.TouchInfo.CenterPoint;

			var mapObject = GetMapObjectFromTouch(position.X, position.Y);
			if(mapObject != null)
			{
				OnMapObjectTap(mapObject);
				return;
			}
			
			var tile = GetTileFromTouch(position.X, position.Y);
			if(tile != null)
			{
				OnTileTap(tile);
			}
		}

		private void ProcessPan(IGestureRecognizer gestureRecognizer)
		{
			if(_isMovementLocked) return;
			ProcessScroll(gestureRecognizer);
		}

		private void ProcessPinch(IGestureRecognizer gestureRecognizer)
		{
			if(_isMovementLocked)
			{
				return;
			}
			if(_gameSettings.MapViewRotationEnabled)
			{
				PichWithRotation(gestureRecognizer);
			}
			else
			{
				PinchSimple(gestureRecognizer);
			}
		}

		private void PinchSimple(IGestureRecognizer gestureRecognizer)
		{
			var info = gestureRecognizer.TouchInfo;
			// Began stores the starting distance and, through ProcessScroll, the pan anchor.
			if (info.Phase == GesturePhaseId.Began)
			{
				_pinchCameraDistance = CameraDistance;
				ProcessScroll(gestureRecognizer);
			}
			else if (info.Phase == GesturePhaseId.Changed || info.Phase == GesturePhaseId.Ended)
			{
				var pinch = gestureRecognizer as IPinchGestureRecognizer;
				if (pinch != null)
				{
					var distance = _pinchCameraDistance / pinch.Scale;
					// Spreading fingers past the minimum distance hands off to OnTileZoom for the
					// tile under the center and resets the recognizer; if no tile is there, the
					// camera is left unchanged.
					if (distance <= MinimumCameraDistance && pinch.Scale > 1)
					{
						var position = info.CenterPoint;
						var tileView = GetTileFromTouch(position.X, position.Y);
						if (tileView != null)
						{
							pinch.Reset();
							OnTileZoom(tileView);
						}
					}
					else if (SetCameraDistance(distance))
					{
						ProcessScroll(gestureRecognizer);
					}
				}
			}
		}

		private void PichWithRotation(IGestureRecognizer gestureRecognizer)
		{
			var gestureInfo = gestureRecognizer.TouchInfo;
			var touch1 = gestureInfo.GetTouch(0);
			var touch2 = gestureInfo.GetTouch(1);
			
			if(gestureInfo.Phase == GesturePhaseId.Began)
			{
				BeginPinchWithRotation(gestureRecognizer, touch1, touch2);
			}
			else if(gestureInfo.Phase == GesturePhaseId.Changed || gestureInfo.Phase == GesturePhaseId.Ended)
			{
				var pinchRecognizer = gestureRecognizer as IPinchGestureRecognizer;
				
				if(pinchRecognizer == null)
				{
					return;
				}
				// With a mouse, BlockPanWithMosueScroll picks the mode from the scroll wheel
				// instead of using DetectMove's threshold.
				if (gestureInfo.InputSource == GestureInputSourceId.Mouse)
				{
					if (!_isRotating || !_isScaling)
					{
						BlockPanWithMosueScroll(gestureInfo);
					}
				}
				
				// With touch, the mode stays undecided until a finger passes the movement
				// threshold.
				if (!_isRotating && !_isScaling)
				{
					DetectMove(touch1, touch2, pinchRecognizer);
				}
				
				if (_isRotating)
				{
					PinchRotate(gestureRecognizer, pinchRecognizer);
				}
				
				if (_isScaling)
				{
					PinchScaling(gestureRecognizer, pinchRecognizer, gestureInfo);
				}
				
				if (gestureInfo.Phase == GesturePhaseId.Ended)
				{
					_gameUi.Compass.Hide();
				}
			}
		}
		
		private void BlockPanWithMosueScroll(IGestureInfo gestureInfo)
		{
			// No wheel movement during Changed means rotate; wheel movement, or any other phase,
			// means scale.
			_isRotating = Input.mouseScrollDelta.y == 0 && gestureInfo.Phase == GesturePhaseId.Changed;
			_isScaling = !_isRotating;
			if (_isRotating)
			{
				_gameUi.Compass.Show();
			}
		}

		private void DetectMove(GestureTouchPosition touch1, GestureTouchPosition touch2, IPinchGestureRecognizer pinchRecognizer)
		{
			Vector2 firstTouchPosition = new Vector2(touch1.X, touch1.Y);
			Vector2 secondTouchPosition = new Vector2(touch2.X, touch2.Y);
			// Example: a touch moving 12 units exceeds 10; with an Angle of 2 (above 1.24) the
			// pinch rotates, otherwise it scales.
			if (Vector2.Distance(_firstTouchInitialVector, firstTouchPosition) >= _scaleRotateTreshold
				|| Vector2.Distance(_secondTouchInitialvector, secondTouchPosition) >= _scaleRotateTreshold)
			{
				//rotate
				if (Mathf.Abs(pinchRecognizer.Angle) > _rotationTreshold)
				{
					_isRotating = true;
					_gameUi.Compass.Show();
				}
				else
				{
					_isScaling = true;
				}
			}												
		}

		private void PinchRotate(IGestureRecognizer gestureRecognizer, IPinchGestureRecognizer pinchRecognizer)
		{
			// Orbits around the map-plane point at screen center, so the view turns in place
			// around what is on screen.
			var centerPoint = GetCameraRotationOrbitCenter();
			_isRotating = true;
			MainCamera.transform.RotateAround(centerPoint, Vector3.up, pinchRecognizer.Angle);
			// The compass shows the negated camera yaw.
			_gameUi.Compass.SetRotation(-CameraRotation.eulerAngles.y);
			// When scaling, PinchScaling runs the scroll instead, so the pan is not applied twice
			// in one event.
			if (!_isScaling)
			{
				ProcessScroll(gestureRecognizer);
			}
		}

		private void PinchScaling(IGestureRecognizer gestureRecognizer, IPinchGestureRecognizer pinchRecognizer,
			IGestureInfo gestureInfo)
		{
			var distance = _pinchCameraDistance / pinchRecognizer.Scale;
			if (distance <= MinimumCameraDistance && pinchRecognizer.Scale > 1)
			{
				var position = gestureInfo.CenterPoint;
				var tileView = GetTileFromTouch(position.X, position.Y);
				if (tileView != null)
				{
					pinchRecognizer.Reset();
					OnTileZoom(tileView);
				}
			}
			else if (SetCameraDistance(distance))
			{
				ProcessScroll(gestureRecognizer);
			}
		}

		private void BeginPinchWithRotation(IGestureRecognizer gestureRecognizer, GestureTouchPosition touch1,
			GestureTouchPosition touch2)
		{
			_pinchCameraDistance = CameraDistance;
			_isRotating = false;
			_isScaling = false;
			_firstTouchInitialVector = new Vector2(touch1.X, touch1.Y);
			_secondTouchInitialvector = new Vector2(touch2.X, touch2.Y);
			ProcessScroll(gestureRecognizer);
		}

		private void ProcessScroll(IGestureRecognizer gestureRecognizer)
		{
			var info = gestureRecognizer.TouchInfo;
			var newPanPosition = default(Vector3);
			// If the gesture center's ray misses the map plane, the event is ignored and the
			// anchor is not updated.
			if (GetMapPlaneProjection(info.CenterPoint.X, info.CenterPoint.Y, out newPanPosition))
			{
				// Began only records the anchor and refreshes UI frames; later phases add the x
				// and z delta to the offset, e.g. anchor (2,0,3) and new point (2.5,0,3) add
				// (0.5,0).
				if (info.Phase != GesturePhaseId.Began)
				{
					var delta = newPanPosition - _panPosition;
				
					if (delta.x <= -_epsilon || delta.x >= _epsilon || delta.z <= -_epsilon || delta.z >= _epsilon)
					{
						_map.Offset += new Vector2(delta.x, delta.z);
						_map.UpdateView(MainCamera, true);
					}
				}
				else
				{
					_gameUi.UpdateFrames();
				}
				_panPosition = newPanPosition;
			}
		}

		private IMapObject GetMapObjectFromTouch(float touchX, float touchY)
		{
			var ray = MainCamera.ScreenPointToRay(new Vector2(touchX, touchY));
			IMapObject mapObject;
			if(_mapObjectsManager.Raycast(ray, out mapObject))
			{
				return mapObject;
			}
			return null;
		}
		
		private IGarrolorTileView GetTileFromTouch(float touchX, float touchY)
		{
			var ray = MainCamera.ScreenPointToRay(new Vector2(touchX, touchY));
			IGarrolorTileView tileView;
			if (_map.Raycast(ray, out tileView))
			{
				return tileView;
			}
			return null;
		}

		private void SetDefaultCameraPosition()
		{
			// Places the camera 8 units back from the pivot along the default view direction, then
			// applies the matching rotation.
			CameraPosition = CameraPivot - (Quaternion.Euler(_defaultCameraRotation) * Vector3.forward * _defaultCameraDistance);
			CameraRotation = Quaternion.Euler(_defaultCameraRotation);
		}
		
		private Vector3 GetCameraRotationOrbitCenter()
		{
			// If the screen-center ray misses the map plane, world origin is used as the orbit
			// center.
			var defaultValue = 0f;
			var mapCenter = Vector3.zero;
			//find the map center point
			
			var ray = MainCamera.ScreenPointToRay(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
			if (_map.MapPlane.Raycast(ray, out defaultValue))
			{
				mapCenter = ray.GetPoint(defaultValue);
			}
			
			return mapCenter;
		}
	}
}
