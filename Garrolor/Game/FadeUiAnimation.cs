/*
 * Only alpha changes and the other colour channels stay as they are. With the default alphas 0 and
 * 1, progress 0.25 gives every graphic alpha 0.25.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>Fades the graphics of its object and children from the start alpha to the finish alpha.</summary>
    public class FadeUiAnimation : UiAnimation
    {
        [SerializeField]
        private float _startAlpha;

        [SerializeField]
        private float _finishAlpha = 1f;

        private Graphic[] _graphics;

        public void Initialize(float startAlpha, float finishAlpha)
        {
            _startAlpha = startAlpha;
            _finishAlpha = finishAlpha;
        }

        protected override void OnPlay()
        {
            // The graphics, inactive ones included, are gathered when play starts; any added later
            // are not faded until the next play.
            _graphics = GetComponentsInChildren<Graphic>(true);
        }

        protected override void Animate(float progress)
        {
            // Covers Animate running before OnPlay.
            if (_graphics == null)
            {
                _graphics = GetComponentsInChildren<Graphic>(true);
            }

            float alpha = Mathf.Lerp(_startAlpha, _finishAlpha, progress);
            foreach (var graphic in _graphics)
            {
                var color = graphic.color;
                color.a = alpha;
                graphic.color = color;
            }
        }
    }
}
