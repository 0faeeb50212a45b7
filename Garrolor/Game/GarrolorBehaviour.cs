/*
 * Base for the MonoBehaviour driving a state's scene: it plays optional show and hide animations
 * as coroutines for state transitions, raises a button-click event, and lets UI close the owning
 * state. GarrolorState finds this component in the loaded scene and calls PlayShowAnimation and
 * PlayHideAnimation on push and pop.
 */
using System;
using System.Collections;

using UnityEngine;

namespace Garrolor.Game
{
    public abstract class GarrolorBehaviour<TState> : PrineFen.Foundation.Unity.UnitySceneBehaviour<TState>, IAnimationTransitionBehaviour, IButtonClickEvent
        where TState : PrineFen.Foundation.Unity.UnityAppState
    {
        #region variables

        [Header("Animations")]
        [SerializeField]
        private UiAnimation _showAnimation;

        [SerializeField]
        private UiAnimation _hideAnimation;

        #endregion variables

        #region events

        public event Action<ButtonClickId> ButtonClickEvent;

        #endregion events

        public void OnButtonClick()
        {
            // Raises only the Default id; GarrolorState relays it to its own static event.
            if(ButtonClickEvent != null)
            {
                ButtonClickEvent(ButtonClickId.Default);
            }
        }

        public virtual void OnClose()
        {
            var state = ParentState;
            if (state != null)
            {
                state.Exit();
            }
        }

        public bool IsShowAnimationFinished
        {
            get { return _showAnimation.IsFinished; }
        }

        #region animations

        public virtual IEnumerator PlayShowAnimation()
        {
            if (_showAnimation != null)
            {
                _showAnimation.Play();
                // If the animation's GameObject is inactive, the coroutine ends right after Play
                // instead of waiting Duration.
                if (_showAnimation.gameObject.activeSelf)
                {
                    yield return new WaitForSeconds(_showAnimation.Duration);
                }
            }
            else
            {
                // With no animation the coroutine still yields once, delaying the transition by
                // one frame.
                yield return null;
            }
        }

        public virtual IEnumerator PlayHideAnimation()
        {
            if (_hideAnimation != null)
            {
                _hideAnimation.Play();
                if (_hideAnimation.gameObject.activeSelf)
                {
                    yield return new WaitForSeconds(_hideAnimation.Duration);
                }
            }
            else
            {
                yield return null;
            }
        }
        #endregion animations
    }
}
