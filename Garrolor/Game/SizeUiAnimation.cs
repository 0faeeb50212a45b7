/*
 * Changes a RectTransform's sizeDelta from a start size to a finish size as progress runs, using
 * the given target or else its own rect.
 */
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>Resizes its rect from the start size to the finish size.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class SizeUiAnimation : UiAnimation
    {
        [SerializeField]
        private RectTransform _target;

        [SerializeField]
        private Vector2 _startSize;

        [SerializeField]
        private Vector2 _finishSize;

        public void Initialize(Vector2 startSize, Vector2 finishSize)
        {
            _startSize = startSize;
            _finishSize = finishSize;
        }

        protected override void Animate(float progress)
        {
            // The Vector2 sizes widen to Vector3 for the clamped lerp and narrow back, dropping
            // the zero z.
            Target.sizeDelta = Vector3.Lerp(_startSize, _finishSize, progress);
        }

        private RectTransform Target
        {
            // RequireComponent guarantees that the object has a RectTransform, so the cast holds.
            get { return _target != null ? _target : (RectTransform)transform; }
        }
    }
}
