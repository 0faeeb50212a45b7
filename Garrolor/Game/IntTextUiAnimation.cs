/*
 * Animates a Text from the number it currently shows to a target. Initialize parses the current
 * text as the start value, with 0 when the text is not an int, and Animate writes the rounded
 * linear blend.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>Counts a number text from the number it shows to the given one.</summary>
    public class IntTextUiAnimation : UiAnimation
    {
        [SerializeField]
        private Text _text;

        private int _startValue;
        private int _finishValue;

        public void Initialize(int value)
        {
            if (!int.TryParse(_text.text, out _startValue))
            {
                _startValue = 0;
            }
            _finishValue = value;
        }

        protected override void Animate(float progress)
        {
            // Mathf.Lerp clamps progress to 0..1. From 10 to 20 at 0.25 gives 12.5, which
            // RoundToInt makes 12, since halves round to the even number.
            _text.text = Mathf.RoundToInt(Mathf.Lerp(_startValue, _finishValue, progress)).ToString();
        }
    }
}
