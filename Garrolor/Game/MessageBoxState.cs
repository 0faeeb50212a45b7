/*
 * Popup state that loads the "MessageBox" scene and passes its notifications on to a static event.
 * When the scene loads, it keeps the scene's UnitySceneBehaviour and, if that implements
 * IButtonClickEvent, forwards its clicks to ButtonClickEvent. Push and pop add WindowOpen and
 * WindowClose. Push and pop animations come from the behaviour when it implements
 * IAnimationTransitionBehaviour; otherwise there are none.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class MessageBoxState : UnityPopupState
    {

        /// <summary>
        /// The event is static, so a subscriber hears from every message box instance.
        /// </summary>
        public static event Action<ButtonClickId> ButtonClickEvent;

        /// <summary>
        /// Null until the scene loads; before then, both animation methods return null.
        /// </summary>
        private UnitySceneBehaviour _stateBehaviour;


        protected sealed override IEnumerator PlayPushAnimation(PdaStackOperationId op)
        {
            return   _stateBehaviour is IAnimationTransitionBehaviour ? (_stateBehaviour as IAnimationTransitionBehaviour).PlayShowAnimation() : null;

        }
        protected sealed override IEnumerator PlayPopAnimation(PdaStackOperationId op)
        {
            return _stateBehaviour is IAnimationTransitionBehaviour ? (_stateBehaviour as IAnimationTransitionBehaviour).PlayHideAnimation() : null;
        }

        protected override void OnSceneLoaded(IUnityScene scene)
        {
            base.OnSceneLoaded(scene);
            _stateBehaviour = ContentManager.GetComponent<UnitySceneBehaviour>();
            var eventSource = _stateBehaviour as IButtonClickEvent;
            if (eventSource != null)
            {
                eventSource.ButtonClickEvent += OnButtonClick;
            }
        }

      


        protected override string GetLevelName()
        {
            return "MessageBox";
        }

        protected override void OnPop()
        {
            base.OnPop();
            // Close is reported after the base pop runs, and open after the base push runs.
            OnButtonClick(ButtonClickId.WindowClose);
        }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);
            OnButtonClick(ButtonClickId.WindowOpen);
        }


        protected void OnButtonClick(ButtonClickId id)
        {
            if(ButtonClickEvent != null)
                ButtonClickEvent(id);
        }


    }
}
