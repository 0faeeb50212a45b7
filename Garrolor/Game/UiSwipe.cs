/*
 * Turns pointer drags on a UI element into left or right swipe notices. Each drag update measures
 * the horizontal distance from where the press began, and once it reaches the threshold it raises
 * DragEvent with the side. Releasing the drag raises EndDragEvent. Handlers live in private
 * delegate fields behind explicit event accessors and are dropped when the object is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Garrolor.Game
{
    /// <summary>Tells when a drag over it goes far enough left or right, and when the drag ends.</summary>
    public class UiSwipe : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        public enum Direction
        {
            Left,
            Right
        }

        [SerializeField]
        private float _minSwipeDistance = 50f;

        private Action<Direction> _dragEvent;
        private Action _endDragEvent;

        public event Action<Direction> DragEvent
        {
            add { _dragEvent += value; }
            remove { _dragEvent -= value; }
        }

        public event Action EndDragEvent
        {
            add { _endDragEvent += value; }
            remove { _endDragEvent -= value; }
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Distance is taken from the press point, not the last frame, so every drag update
            // past the threshold fires again; e.g. press at x 100 and pointer at 40 gives −60,
            // which passes 50 and reports Left.
            float distance = eventData.position.x - eventData.pressPosition.x;
            if (Mathf.Abs(distance) >= _minSwipeDistance && _dragEvent != null)
            {
                _dragEvent(distance > 0f ? Direction.Right : Direction.Left);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_endDragEvent != null)
            {
                _endDragEvent();
            }
        }

        private void OnDestroy()
        {
            _dragEvent = null;
            _endDragEvent = null;
        }
    }
}
