/*
 * Animates a slider's value from a start value to a finish value as progress advances.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>Moves a slider from the start value to the finish value.</summary>
    public class SliderUiAnimation : UiAnimation
    {
        [SerializeField]
        private Slider _slider;

        /// <summary>
        /// These are not serialized, so both stay 0 until Initialize is called.
        /// </summary>
        private float _startValue;
        private float _finishValue;

        public void Initialize(float startValue, float finishValue)
        {
            _startValue = startValue;
            _finishValue = finishValue;
        }

        protected override void Animate(float progress)
        {
            // The Slider clamps the result to its own range.
            _slider.value = Mathf.Lerp(_startValue, _finishValue, progress);
        }
    }
}
