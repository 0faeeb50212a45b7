/*
 * Drives a substate's UI root: Show activates the root and plays an optional show animation, Hide
 * plays an optional hide animation and then deactivates the root, and OnCloseClicked raises Close,
 * which GarrolorSubstate turns into its OnClose hook. Subclasses may swap the animations through
 * the protected properties.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Garrolor.Game
{
    public class GarrolorSubstateBehaviour : MonoBehaviour
    {
        #region variables

        [Header("Root")]
        [SerializeField]
        private GameObject _rootGo;

        [Header("Animations")]
        [SerializeField]
        private UiAnimation _showAnimation;

        [SerializeField]
        private UiAnimation _hideAnimation;

        private Action _closeEvent;

        #endregion variables

        #region events

        public event Action Close
        {
            add { _closeEvent += value; }
            remove { _closeEvent -= value; }
        }
        #endregion events

        #region properties

        public bool IsShowAnimationFinished
        {
            get { return _showAnimation.IsFinished; }
        }

        protected UiAnimation ShowAnimation
        {
            get { return _showAnimation; }
            set { _showAnimation = value; }
        }

        protected UiAnimation HideAnimation
        {
            get { return _hideAnimation; }
            set { _hideAnimation = value; }
        }

        #endregion properties

        #region methods

        public void OnCloseClicked()
        {
            if(_closeEvent != null)
            {
               _closeEvent();
            }
        }

        #endregion methods
        #region animations

        public virtual IEnumerator Show()
        {
            // Activated before playing so the animation runs on a visible root.
            _rootGo.SetActive(true);
            if (_showAnimation != null)
            {
                _showAnimation.Play();
                 // Unlike GarrolorBehaviour, this waits the full Duration even if the animation's
                 // GameObject is inactive.
                 yield return new WaitForSeconds(_showAnimation.Duration);
            }

        }

        public virtual IEnumerator Hide()
        {
            if (_hideAnimation != null)
            {
                _hideAnimation.Play();
                yield return new WaitForSeconds(_hideAnimation.Duration);
            }

            // Deactivated only after the wait, so the hide animation stays visible; with no hide
            // animation the root turns off immediately.
            _rootGo.SetActive(false);
        }

        #endregion animations
    }
}
