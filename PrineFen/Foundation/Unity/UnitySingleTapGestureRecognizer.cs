/*
 * Recognizes a quick single tap from one finger or the left mouse button. A press starts it.
 * GetNextState then fails it once it has lasted longer than the maximum duration or drifted beyond
 * the maximum offset from _startPosition, and ends it on release. The delegate fires only in the
 * Ended phase, so listeners see one call per successful tap.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Represents single-tap gesture recognizer for Unity.
    internal sealed class UnitySingleTapGestureRecognizer : UnitySingleTouchGestureRecognizer, ITapGestureRecognizer
    {
        [SerializeField]
        [Tooltip("Maximum time until touch end")]
        private float _maximumTouchDuration = 0.5f;
        [SerializeField]
        [Tooltip("Maximum touch offset from initial position")]
        private float _maximumTouchOffset = 5.0f;

        protected override GestureRecognizerStateId GetNextState(GestureInputSourceId inputSource)
        {
            // Checked before anything else, so a release at 0.6 s with the default 0.5 s limit
            // fails instead of ending.
            if (TimeSinceStarted > _maximumTouchDuration)
            {
                return GestureRecognizerStateId.Failed;
            }

            if (inputSource == GestureInputSourceId.Mouse)
            {
                // The mouse release is checked before the position, so a release ends the tap even
                // if the cursor moved beyond the offset in that frame.
                if (Input.GetMouseButtonUp(0))
                {
                    return GestureRecognizerStateId.Ended;
                }
                if (Input.GetMouseButton(0))
                {
                    if (CheckTouchPosition(Input.mousePosition))
                    {
                        return GestureRecognizerStateId.Possible;
                    }
                }
            }
            else
            {
                if (Input.touchCount == 1)
                {
                    var touch = Input.GetTouch(0);
                    // For touch the position is checked before the phase, so a finger lifting
                    // beyond the offset fails rather than ends.
                    if (CheckTouchPosition(touch.position))
                    {
                        if (touch.phase == TouchPhase.Ended)
                        {
                            return GestureRecognizerStateId.Ended;
                        }
                        else if (touch.phase == TouchPhase.Canceled)
                        {
                            return GestureRecognizerStateId.Canceled;
                        }

                        return GestureRecognizerStateId.Possible;
                    }
                }
            }

            return GestureRecognizerStateId.Failed;
        }

        protected override bool OnGestureStart(GestureInputSourceId inputSource)
        {
            if (inputSource == GestureInputSourceId.Mouse)
            {
                return (Input.GetMouseButtonDown(0) && IsWorldTouch(-1));
            }
            else if (Input.touchCount == 1)
            {
                var touch = Input.GetTouch(0);
                return (touch.phase == TouchPhase.Began && IsWorldTouch(0));
            }

            return false;
        }

        protected override void OnGestureUpdate(GestureInputSourceId inputSource, GesturePhaseId gesturePhase)
        {
            if (gesturePhase == GesturePhaseId.Ended)
            {
                // Intermediate phases are ignored; only a completed tap notifies.
                ExecuteDelegate();
            }
        }

        private bool CheckTouchPosition(Vector2 pos)
        {
            // Each axis is tested separately, so the allowed area is a square: an offset of (4,4)
            // passes at the default 5 even though its distance is about 5.66, while (6,0) fails.
            var diffX = Mathf.Abs(pos.x - _startPosition.x);
            var diffY = Mathf.Abs(pos.y - _startPosition.y);
            if ((diffX > _maximumTouchOffset) || (diffY > _maximumTouchOffset))
            {
                return false;
            }
            return true;
        }

        public int NumberOfTouchesRequired { get { return 1; } }

        public float MaximumTouchOffset
        {
            get { return _maximumTouchOffset; }
            set { _maximumTouchOffset = value; }
        }

        public float MaximumTouchDuration
        {
            get { return _maximumTouchDuration; }
            set { _maximumTouchDuration = value; }
        }
    }
}
