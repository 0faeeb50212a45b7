/*
 * Moves a UI element along a quadratic Bezier curve whose three points Initialize sets before
 * playback; if Initialize is never called, all three points stay at zero.
 */
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>Moves its rect (anchored position) along a quadratic Bezier curve: start, control point, finish.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class BezierCurveMoveUiAnimation : UiAnimation
    {
        private Vector2 _startPosition;
        private Vector2 _controlPosition;
        private Vector2 _finishPosition;

        public void Initialize(Vector2 startPosition, Vector2 controlPosition, Vector2 finishPosition)
        {
            _startPosition = startPosition;
            _controlPosition = controlPosition;
            _finishPosition = finishPosition;
        }

        protected override void Animate(float progress)
        {
            // Quadratic Bezier weights: at progress 0.5 the position is 0.25 of start plus 0.5 of
            // control plus 0.25 of finish; progress 0 gives start and progress 1 gives finish.
            float rest = 1f - progress;
            ((RectTransform)transform).anchoredPosition = (rest * rest) * _startPosition
                + (2f * rest * progress) * _controlPosition
                + (progress * progress) * _finishPosition;
        }
    }
}
