/*
 * Shows one auto-battle unit group: its icon, a count badge, a health bar and a skull death
 * effect. Each frame update moves it to its anchor's world position. The manager creates it and
 * calls Initialize, and the side flag only decides which health bar fill sprite it uses.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;
using System.Collections;

namespace Garrolor.Game
{
    public class AutoBattleUnitFrame : UnityUiFrame, IUiAutoBattleUnitFrame
    {
        [SerializeField]
        private GameObject _frameRoot;

        [SerializeField]
        private Image _unitIcon;

        [SerializeField]
        private Text _unitCount;

        [SerializeField]
        private GameObject _unitCountRoot;

        [SerializeField]
        private FadeUiAnimation _skullFadeAnimation;

        [SerializeField]
        private MoveUIAnimation _skullMoveAnimation;

        [SerializeField]
        private Slider _hpBar;

        [SerializeField]
        private Image _hpBarFillngImage;

        [SerializeField]
        private Sprite _rightSideGroupHpBarSprite;

        public void Initialize(AutoBattleUiFrameManager uiManager, Transform parent, Transform anchor, bool leftSide)
        {
            base.Initialize(uiManager, parent, anchor);
            // Left-side frames keep the prefab's fill sprite; only right-side frames get the
            // alternative one.
            if (!leftSide)
            {
                _hpBarFillngImage.sprite = _rightSideGroupHpBarSprite;
            }
        }

        protected override void OnUpdateFrame(Transform anchorTransform)
        {
            base.SetAnchorPosition(anchorTransform.position);
        }

        public bool FlipX
        {
            get
            {
                return _unitIcon.transform.localScale.x < 0;
            }

            set
            {
                // The setter keeps the icon's scale size and sets only its sign. An x scale of 2
                // becomes -2 for true and 2 for false, and setting true twice still leaves -2.
                var scale = _unitIcon.transform.localScale;
                var scaleX = Mathf.Abs(scale.x);
                var scaleFlag = value ? -scaleX : scaleX;
                _unitIcon.transform.localScale = new Vector3(scaleFlag, scale.y, scale.z);
            }
        }

        public bool FlipY
        {
            get
            {
                return _unitIcon.transform.localScale.y < 0;
            }

            set
            {
                var scale = _unitIcon.transform.localScale;
                var scaleY = Mathf.Abs(scale.y);
                var scaleFlag = value ? -scaleY : scaleY;
                _unitIcon.transform.localScale = new Vector3(scale.x, scaleFlag, scale.z);
            }
        }

        public void SetUserIcon(Sprite icon)
        {
            if (_unitIcon != null)
            {
                _unitIcon.sprite = icon;
            }
        }

        public void SetUnitCount(int count)
        {
            _unitCount.text = count.ToString();
            // The text is always updated, but the badge shows only for groups of two or more, so a
            // count of 1 or 0 hides it.
            _unitCountRoot.SetActive(count > 1);
        }

        public void SetHealth(int health)
        {
            // Health is read as a percentage, so 50 gives a slider value of 0.5.
            _hpBar.value = health / (float)100;
        }

        public IEnumerator PlayDeathAnimation(bool isAllUnitsDead)
        {
            _skullMoveAnimation.Play();
            _skullFadeAnimation.Play();
            // The frame root hides only when the whole group is dead; the skull animations play
            // either way, and the coroutine ends after the fade's duration.
            if (isAllUnitsDead)
            {
                _frameRoot.SetActive(false);
            }
            yield return new WaitForSeconds(_skullFadeAnimation.Duration);
        }

        protected override void Dispose(bool disposing)
        {
            // Stops the death coroutine and both skull animations before the base disposal; the
            // null checks let disposal go on when an animation reference is unset.
            StopAllCoroutines();
            if (_skullFadeAnimation != null)
            {
                _skullFadeAnimation.Stop();
            }
            if (_skullMoveAnimation != null)
            {
                _skullMoveAnimation.Stop();
            }
            base.Dispose(disposing);
        }
    }
}
