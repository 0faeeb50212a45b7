using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>Moves its rect (anchored position) from the start position to the finish position.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class MoveUIAnimation : UiAnimation
    {
        [SerializeField]
        private RectTransform _target;

        [SerializeField]
        private Vector3 _startPosition;

        [SerializeField]
        private Vector3 _finishPosition;

        public Vector3 StartPostion
        {
            get { return _startPosition; }
        }

        public Vector3 FinishPostion
        {
            get { return _finishPosition; }
        }

        /// <summary>
        /// Sets only the positions; the duration and the rect's current place are left as they are.
        /// </summary>
        public void Initialize(Vector3 startPosition, Vector3 finishPosition)
        {
            _startPosition = startPosition;
            _finishPosition = finishPosition;
        }

        /// <summary>Sets the positions and the duration; moves the rect to the start at once when asked.</summary>
        public void Initialize(Vector3 startPosition, Vector3 finishPosition, float duration, bool moveToStart = false)
        {
            Initialize(startPosition, finishPosition);
            Duration = duration;
            if (moveToStart)
            {
                ResetToStartPosition();
            }
        }

        protected override void Animate(float progress)
        {
            // Vector3.Lerp clamps progress to 0..1, so values outside that range stop at the start
            // or finish. Assigning to the Vector2 anchoredPosition drops the z of both positions.
            Target.anchoredPosition = Vector3.Lerp(_startPosition, _finishPosition, progress);
        }

        private RectTransform Target
        {
            // Falls back to this object's own rect, which RequireComponent guarantees exists.
            get { return _target != null ? _target : (RectTransform)transform; }
        }
    }
}
