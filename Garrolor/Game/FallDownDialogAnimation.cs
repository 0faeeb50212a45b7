/*
 * Offsets the dialog upward by a height that shrinks to zero as progress reaches 1. With the
 * default 800, progress 0.5 puts it 400 units above its place.
 */
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>A dialog falls from above its place into it.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class FallDownDialogAnimation : UiAnimation
    {
        [SerializeField]
        private RectTransform _dialog;

        [SerializeField]
        private float _fallHeight = 800f;

        private Vector2 _place;
        private bool _hasPlace;

        public bool IsDone
        {
            get { return IsFinished; }
        }

        protected override void OnPlay()
        {
            // The resting position is taken on the first play only, so a replay starts from the
            // same place even if an earlier play stopped mid-fall.
            if (!_hasPlace)
            {
                _place = Dialog.anchoredPosition;
                _hasPlace = true;
            }
        }

        protected override void Animate(float progress)
        {
            if (_hasPlace)
            {
                Dialog.anchoredPosition = _place + new Vector2(0f, _fallHeight * (1f - progress));
            }
        }

        private RectTransform Dialog
        {
            get { return _dialog != null ? _dialog : (RectTransform)transform; }
        }
    }
}
