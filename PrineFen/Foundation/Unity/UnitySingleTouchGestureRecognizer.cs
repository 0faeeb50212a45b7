/*
 * Specializes the gesture recognizer for one pointer. It keeps a single touch record that follows
 * either the mouse or the first Unity touch, remembers where the gesture started, and clears the
 * record on Reset.
 */
using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    internal abstract class UnitySingleTouchGestureRecognizer : UnityGestureRecognizer
    {
        protected GestureTouchPosition _touchInfo;
        protected Vector2 _startPosition;

        // Accessors

        public override GestureTouchPosition CenterPoint
        {
            // Always returns the single record, so unlike the base this never throws, even with no
            // gesture in progress.
            get { return _touchInfo; }
        }

        public override int TouchCount
        {
            get { return 1; }
        }

        public override GestureTouchPosition GetTouch(int touchId)
        {
            if (touchId == 0)
                return _touchInfo;

            throw new IndexOutOfRangeException();
        }

        // Protected

        protected override void OnGestureUpdateTouchPosition(GestureInputSourceId inputSource, bool initialPosition)
        {
            // A source other than Mouse or Touches leaves the position at zero; Touches reads
            // index 0 of Input's list, not a particular finger id.
            Vector2 position = Vector2.zero;

            if (inputSource == GestureInputSourceId.Mouse)
                position = Input.mousePosition;
            else if (inputSource == GestureInputSourceId.Touches)
                position = Input.GetTouch(0).position;

            if (initialPosition)
            {
                _touchInfo.LastX = position.x;
                _touchInfo.LastY = position.y;
                _startPosition = position;
            }
            else
            {
                // Later calls shift the previous position into Last, e.g. X 100 then a mouse at
                // 130 gives LastX 100 and X 130; the first call sets both to the same point, so
                // the first delta is zero.
                _touchInfo.LastX = _touchInfo.X;
                _touchInfo.LastY = _touchInfo.Y;
            }
            _touchInfo.X = position.x;
            _touchInfo.Y = position.y;
        }

        // IGestureInfo

        public override void Reset()
        {
            base.Reset();

            _touchInfo.Reset();
        }
    }
}
