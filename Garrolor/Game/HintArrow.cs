/*
 * Positions, rotates and shows a UI arrow that points at a screen spot or at a RectTransform.
 * Positions come in as viewport fractions from 0 to 1 and are scaled by the parent Canvas size
 * cached in Start. Awake pins the arrow's anchors to the parent's lower-left corner, so
 * anchoredPosition is measured from there. The RectTransform overloads place the arrow at the
 * middle of the target edge named by the anchor. The slider variant also retargets a
 * MoveUIAnimation to sweep along the target, and restores the saved settings when hidden.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class HintArrow : MonoBehaviour, IHintArrow
    {
        [SerializeField]
        private RectTransform _viewRectTransform;
        [SerializeField]
        private MoveUIAnimation _moveUiAnimation;
        /// <summary>
        /// Set from the parent Canvas size in Start; calls made before Start use the serialized
        /// value.
        /// </summary>
        [ReadOnlyField, SerializeField]
        private Vector2 _resolution;

        /// <summary>
        /// Saved by ShowSliderAnimation and restored by HideSliderAnimation.
        /// </summary>
        private Vector3 _startPositionStandartMoveAnimation;
        private Vector3 _finishPositionStandartMoveAnimation;

        private float _durationStandartMoveAnimation;
        private bool _isVisible;

        private bool _isSliderAnimationActive;

        public bool IsVisible { get { return _isVisible; } }

        public bool IsSliderAnimationActive { get { return _isSliderAnimationActive; } }

        public void Hide()
        {
            _viewRectTransform.gameObject.SetActive(false);
            _isVisible = false;
        }

        /// <summary>
        /// The target is a viewport fraction: with a 1920x1080 canvas, (0.5, 0.25) lands at (960,
        /// 270) from the lower-left corner. Top keeps 0 degrees, Left turns 90, Bottom 180 and
        /// Right 270.
        /// </summary>
        public void Show(Vector3 target, HintArrowAnchorId ancor = HintArrowAnchorId.Top)
        {
            float rotatingZ = 0.0f;

            if (ancor == HintArrowAnchorId.Bottom)
                rotatingZ = 180;
            else if (ancor == HintArrowAnchorId.Left)
                rotatingZ = 90;
            else if (ancor == HintArrowAnchorId.Right)
                rotatingZ = 270;

            _viewRectTransform.anchoredPosition = new Vector2(target.x * _resolution.x, target.y * _resolution.y);
            _viewRectTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, rotatingZ);

            _viewRectTransform.gameObject.SetActive(true);
            _isVisible = true;
        }

        public void ShowWithOldPosition()
        {
            _viewRectTransform.gameObject.SetActive(true);
            _isVisible = true;
        }

        public void Show(RectTransform target, HintArrowAnchorId anchor = HintArrowAnchorId.Top)
        {
            Vector2 center01, size01;
            target.GetVieportCoordinates(out center01, out size01);

            Show(center01, size01, anchor);
        }

        /// <summary>
        /// Call HideSliderAnimation before a second ShowSliderAnimation; otherwise the saved
        /// standard settings are replaced by this slider's values. The sweep runs from the target's
        /// left offset to its right offset along its top offset over 1.5 seconds, with the arrow
        /// scaled to 0.75.
        /// </summary>
        public void ShowSliderAnimation(RectTransform target)
        {
            Vector2 center01, size01;
            var anchor = HintArrowAnchorId.Top;

            _viewRectTransform.localScale = new Vector3(0.75f, 0.75f, 0.0f);
            target.GetVieportCoordinates(out center01, out size01);

            _startPositionStandartMoveAnimation = _moveUiAnimation.StartPostion;
            _finishPositionStandartMoveAnimation = _moveUiAnimation.FinishPostion;
            _durationStandartMoveAnimation = _moveUiAnimation.Duration;

            var startPosition = new Vector3(target.offsetMin.x, target.offsetMax.y, 0.0f);
            var finishPosition = new Vector3(target.offsetMax.x, target.offsetMax.y, 0.0f);
            _moveUiAnimation.Initialize(startPosition, finishPosition, 1.5f);

            Show(center01, size01, anchor);
            _isSliderAnimationActive = true;
        }

        public void HideSliderAnimation()
        {
            _viewRectTransform.localScale = new Vector3(1.0f, 1.0f, 0.0f);

            _moveUiAnimation.Initialize(_startPositionStandartMoveAnimation, _finishPositionStandartMoveAnimation, _durationStandartMoveAnimation,true);

            Hide(); 
            _isSliderAnimationActive = false;
        }

        private void Awake()
        {
            _viewRectTransform.anchorMax = _viewRectTransform.anchorMin = Vector2.zero;
        }

        private void Start()
        {
            _resolution = _viewRectTransform.GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta;
        }

        /// <summary>
        /// Moves from the target's center to the middle of the edge on the anchor side. For
        /// example, center (0.5, 0.5), size (0.2, 0.1) and Top give offset (0, 0.05) and position
        /// (0.5, 0.55). Unknown anchors throw.
        /// </summary>
        private void Show(Vector2 rectCenter01, Vector2 rectSize01, HintArrowAnchorId anchor)
        {
            var rotDir = Vector2.left;

            if (anchor == HintArrowAnchorId.Top)
                rotDir = Vector2.up;
            else if (anchor == HintArrowAnchorId.Bottom)
                rotDir = Vector2.down;
            else if (anchor == HintArrowAnchorId.Left)
                rotDir = Vector2.left;
            else if (anchor == HintArrowAnchorId.Right)
                rotDir = Vector2.right;
            else
                throw new Exception("unknown direction");

            var offset = new Vector2(rotDir.x * rectSize01.x, rotDir.y * rectSize01.y) * 0.5f;
            var position2 = rectCenter01 + offset;
            // This resolves to the public Vector3 overload through the implicit Vector2
            // conversion, with z set to 0.
            Show(position2, anchor);
        }
    }
}
