/*
 * Scales its object uniformly on every axis between two factors as the animation advances;
 * Initialize can replace the inspector values.
 */
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>Scales its object evenly from the start scale to the finish scale.</summary>
    public class ScaleUiAnimation : UiAnimation
    {
        [SerializeField]
        private float _startScale;

        [SerializeField]
        private float _finishScale = 1f;

        public void Initialize(float startScale, float finishScale)
        {
            _startScale = startScale;
            _finishScale = finishScale;
        }

        protected override void Animate(float progress)
        {
            // Mathf.Lerp clamps progress to 0..1, so going from 0 to 1 at progress 0.5 gives scale
            // 0.5.
            transform.localScale = Vector3.one * Mathf.Lerp(_startScale, _finishScale, progress);
        }
    }
}
