/*
 * Recognizes a one-finger drag, or a left-mouse drag, as a continuous pan. OnGestureStart decides
 * whether a pan begins. GetNextState is then polled to keep it Possible, end it or cancel it, and
 * OnGestureUpdate fires the delegate on every update. Touch counts are fixed at one.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Represents the one-finger pan gesture recognizer for Unity.
    internal class UnityOneFingerPanGestureRecognizer : UnitySingleTouchGestureRecognizer, IPanGestureRecognizer
    {
        private Touch[] _tmpTouches = new Touch[1];

        protected override GestureRecognizerStateId GetNextState(GestureInputSourceId inputSource)
        {
            // For the mouse, release ends the pan and a held left button keeps it going; if
            // neither holds, the mouse path falls through to Failed.
            if (inputSource == GestureInputSourceId.Mouse)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    return GestureRecognizerStateId.Ended;
                }

                if (Input.GetMouseButton(0))
                {
                    return GestureRecognizerStateId.Possible;
                }
            }
            else
            {
                // Any touch count other than one fails the pan, for example when a second finger
                // lands.
                if (Input.touchCount == 1)
                {
                    Touch touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Ended)
                    {
                        return GestureRecognizerStateId.Ended;
                    }
                    if (touch.phase == TouchPhase.Canceled)
                    {
                        return GestureRecognizerStateId.Canceled;
                    }

                    return GestureRecognizerStateId.Possible;
                }
            }

            return GestureRecognizerStateId.Failed;
        }

        protected override bool OnGestureStart(GestureInputSourceId inputSource)
        {
            if (inputSource == GestureInputSourceId.Mouse)
            {
                // A left press starts a pan only while the right button is up, and only if
                // IsWorldTouch accepts it, with -1 passed in place of a finger id.
                if (Input.GetMouseButtonDown(0) && !Input.GetMouseButton(1))
                {
                    return IsWorldTouch(-1);
                }
                // Releasing the right button while the left is still held starts a pan without the
                // IsWorldTouch check.
                if (Input.GetMouseButtonUp(1) && Input.GetMouseButton(0))
                {
                    return true;
                }
            }
            else if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);
                return ((touch.phase == TouchPhase.Began) && IsWorldTouch(touch.fingerId));
            }

            return false;
        }

        protected override void OnGestureUpdate(GestureInputSourceId inputSource, GesturePhaseId gesturePhase)
        {
            // Fires on every update phase, not only at the end, so listeners receive continuous
            // movement.
            ExecuteDelegate();
        }

        public int MinimumNumberOfTouches { get { return 1; } }

        public int MaximumNumberOfTouches { get { return 1; } }

        /// <summary>
        /// Always 0; assignments are discarded.
        /// </summary>
        public float MaximumTouchesDistance
        {
            get { return 0; }
            set { }
        }

        public override bool IsContinuous { get { return true; } }
    }
}
