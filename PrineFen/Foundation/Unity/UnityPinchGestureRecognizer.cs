/*
 * Recognizes a two-finger pinch, or a mouse emulation of one using the scroll wheel or Ctrl plus
 * the left button, and reports scale, velocity, angle and center. OnGestureStart starts the
 * gesture and GetNextState is polled to continue, end or cancel it. OnGestureUpdateTouchPosition
 * records current and previous positions of two points: both fingers, or for the mouse the cursor
 * and the screen center. It is called with initialPosition true to seed the state. OnGestureUpdate
 * multiplies in the wheel factor for the mouse and fires the delegate. Reset returns all of this
 * state to defaults.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Represents pinch gesture recognizer for Unity.
    internal class UnityPinchGestureRecognizer : UnityGestureRecognizer, IPinchGestureRecognizer
    {
        /// <summary>
        /// Scale per wheel unit: one notch up gives 1.04, one notch down gives 1/1.04, about 0.96.
        /// </summary>
        [SerializeField]
        private float _mouseScrollSpeedFactor = 1.04f;

        /// <summary>
        /// Used by Scale only while _initialDistance is near zero, which is the case for mouse
        /// input.
        /// </summary>
        private float _scale = 1.0f;
        private float _initialDistance = 0.0f;

        /// <summary>
        /// Slots 0 and 1 hold the two points; GetTouch indexes this array directly, so only ids 0
        /// and 1 are valid.
        /// </summary>
        private GestureTouchPosition[] _touchInfo = new GestureTouchPosition[2];
        private GestureTouchPosition _touchCenter;

        protected override GestureRecognizerStateId GetNextState(GestureInputSourceId inputSource)
        {
            if (inputSource == GestureInputSourceId.Mouse)
            {
                // The mouse gesture stays alive while the wheel moves or Ctrl plus left button is
                // held, and ends in the first frame where neither is true.
                if (IsMouseInputProvided())
                {
                    return GestureRecognizerStateId.Possible;
                }
                
                return GestureRecognizerStateId.Ended;
            }

            if (Input.touchCount == 2)
            {
                var touch1 = Input.GetTouch(0);
                var touch2 = Input.GetTouch(1);
                // Ended is checked before Canceled, so one finger lifting while the other is
                // canceled reports Ended.
                if (touch1.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Ended)
                {
                    return GestureRecognizerStateId.Ended;
                }
                if (touch1.phase == TouchPhase.Canceled || touch2.phase == TouchPhase.Canceled)
                {
                    return GestureRecognizerStateId.Canceled;
                }

                return GestureRecognizerStateId.Possible;
            }

            // Any touch count other than two fails the pinch.
            return GestureRecognizerStateId.Failed;
        }

        protected override bool OnGestureStart(GestureInputSourceId inputSource)
        {
            if (inputSource == GestureInputSourceId.Mouse)
            {
                return IsMouseInputProvided() && IsWorldTouch(-1);
            }

            if (Input.touchCount == 2)
            {
                var touch1 = Input.GetTouch(0);
                var touch2 = Input.GetTouch(1);
                // Starts when one finger lands while the other is already down (moved or
                // stationary) and the new finger passes IsWorldTouch, or when both land in the
                // same frame and both pass.
                return
                    ((touch1.phase == TouchPhase.Began) && ((touch2.phase == TouchPhase.Moved) || (touch2.phase == TouchPhase.Stationary)) && IsWorldTouch(touch1.fingerId)) ||
                    ((touch2.phase == TouchPhase.Began) && ((touch1.phase == TouchPhase.Moved) || (touch1.phase == TouchPhase.Stationary)) && IsWorldTouch(touch2.fingerId)) ||
                    ((touch1.phase == TouchPhase.Began) && (touch2.phase == TouchPhase.Began) && IsWorldTouch(touch1.fingerId) && IsWorldTouch(touch2.fingerId));
            }

            return false;
        }

        protected override void OnGestureUpdate(GestureInputSourceId inputSource, GesturePhaseId gesturePhase)
        {
            if (inputSource == GestureInputSourceId.Mouse)
            {
                // Factors compound frame by frame: two frames of one notch up give 1.04 × 1.04 ≈
                // 1.08.
                _scale *= CalcScaleFromScrollDelta();
            }

            ExecuteDelegate();
        }

        protected override void OnGestureUpdateTouchPosition(GestureInputSourceId inputSource, bool initialPosition)
        {
            Vector2 pos1, pos2;
            if (inputSource == GestureInputSourceId.Mouse)
            {
                pos1 = Input.mousePosition;
                // The mouse pinch pivots around the screen center, so the cursor's distance to it
                // defines the two-point geometry.
                pos2 = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            }
            else
            {
                pos1 = Input.GetTouch(0).position;
                pos2 = Input.GetTouch(1).position;
            }

            if (initialPosition)
            {
                _touchInfo[0].LastX = pos1.x;
                _touchInfo[0].LastY = pos1.y;
                _touchInfo[1].LastX = pos2.x;
                _touchInfo[1].LastY = pos2.y;

                if (inputSource == GestureInputSourceId.Mouse)
                {
                    // A zero initial distance makes Scale use the wheel-driven _scale instead of
                    // the point distance.
                    _touchCenter.LastX = pos1.x;
                    _touchCenter.LastY = pos1.y;
                    _initialDistance = 0.0f;
                    _scale = CalcScaleFromScrollDelta();
                }
                else
                {
                    _touchCenter.LastX = (pos1.x + pos2.x) * 0.5f;
                    _touchCenter.LastY = (pos1.y + pos2.y) * 0.5f;
                    // Example: fingers at (100,100) and (400,500) give a distance of 500 and a
                    // center of (250,300).
                    _initialDistance = Vector2.Distance(pos1, pos2);
                    _scale = 1.0f;
                }
            }
            else
            {
                // Current values move into Last before being overwritten, so Last always holds the
                // previous frame, which Angle compares against.
                _touchInfo[0].LastX = _touchInfo[0].X;
                _touchInfo[0].LastY = _touchInfo[0].Y;
                _touchInfo[1].LastX = _touchInfo[1].X;
                _touchInfo[1].LastY = _touchInfo[1].Y;

                _touchCenter.LastX = _touchCenter.X;
                _touchCenter.LastY = _touchCenter.Y;
            }

            _touchInfo[0].X = pos1.x;
            _touchInfo[0].Y = pos1.y;
            _touchInfo[1].X = pos2.x;
            _touchInfo[1].Y = pos2.y;

            // For the mouse this is the midpoint between the cursor and the screen center, not the
            // cursor itself.
            _touchCenter.X = (pos1.x + pos2.x) * 0.5f;
            _touchCenter.Y = (pos1.y + pos2.y) * 0.5f;
        }

        public float Scale
        {
            // Ratio of current to initial finger distance: an initial distance of 500 and a
            // current one of 750 give 1.5.
            get { return ((_initialDistance > Mathf.Epsilon) ? (Vector2.Distance(new Vector2(_touchInfo[0].X, _touchInfo[0].Y),
                new Vector2(_touchInfo[1].X, _touchInfo[1].Y)) / _initialDistance) : _scale); }
        }

        public float Velocity
        {
            get
            {
                var scale = Scale;
                // Growth gives a positive rate and shrinking a negative one. Scale 1.5 after 0.5 s
                // gives 3, and scale 0.5 after 2 s gives -1/0.5/2 = -1.
                if (scale > 1.0f)
                {
                    return (scale / TimeSinceStarted);
                }

                return (-1.0f / scale / TimeSinceStarted);
            }
        }

        public float Angle
        {
            // Rotation of the line through both points between the previous and current frame, in
            // degrees.
            get { return GetAngularDiff(_touchInfo[0], _touchInfo[1]); }
        }

        public override void Reset()
        {
            base.Reset();

            _scale = 1.0f;
            _initialDistance = 0;
            _touchCenter.Reset();
            _touchInfo[0].Reset();
            _touchInfo[1].Reset();
        }

        public override GestureTouchPosition CenterPoint { get { return _touchCenter; } }

        public override bool IsContinuous { get { return true; } }

        public override int TouchCount { get { return 2; } }

        public override GestureTouchPosition GetTouch(int touchId)
        {
            return _touchInfo[touchId];
        }

        private bool IsMouseInputProvided()
        {
            var ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            var mouseButton = Input.GetMouseButton(0);
            var mouseWheel = (Input.mouseScrollDelta.y != 0);

            // The wheel alone is enough; the left button counts only together with either Ctrl
            // key.
            return (mouseWheel || (ctrl && mouseButton));
        }

        private float CalcScaleFromScrollDelta()
        {
            // Example: y = 2 gives 2.08, y = -1 gives -1/(-1.04) ≈ 0.96, and y = 0 gives 1,
            // leaving the scale unchanged.
            var y = Input.mouseScrollDelta.y;
            if (y > 0)
            {
                return (y * _mouseScrollSpeedFactor);
            }
            if (y < 0)
            {
                return (-1.0f / (y * _mouseScrollSpeedFactor));
            }

            return 1.0f;
        }

        private float GetAngularDiff(GestureTouchPosition touch1, GestureTouchPosition touch2)
        {
            float x = touch1.Y - touch2.Y;
            float y = touch1.X - touch2.X;
            // Atan2 of the y and x differences (the local names are swapped), converted from
            // radians to degrees, giving -180 to 180.
            float v1 = Mathf.Atan2(x, y) * 57.29578f;

            float x1 = touch1.LastY - touch2.LastY;
            float y1 = touch1.LastX - touch2.LastX;
            float v2 = Mathf.Atan2(x1, y1) * 57.29578f;

            // Corrects the jump across ±180: previous -170 and current 170 become -190, so the
            // result is -20 rather than 340.
            if (v1 > 90.0f && v2 < -90.0f)
            {
                v1 -= 360.0f;
            }
            if (v1 < -90.0f && v2 > 90.0f)
            {
                v1 += 360.0f;
            }

            return (v1 - v2);
        }
    }
}
