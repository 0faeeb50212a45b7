/*
 * Tutorial arrow shown at a UI rect or a world point, anchored at Top by default, or again at its
 * last position; the slider animation is shown and hidden separately.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public interface IHintArrow
	{
		bool IsVisible { get; }
        bool IsSliderAnimationActive { get; }

        void ShowWithOldPosition();
        void Show(RectTransform target, HintArrowAnchorId anchor = HintArrowAnchorId.Top);
        void Show(Vector3 target, HintArrowAnchorId ancor = HintArrowAnchorId.Top);
        void ShowSliderAnimation(RectTransform target);
		void Hide();
        void HideSliderAnimation();
	}
}
