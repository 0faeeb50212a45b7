/*
 * Base for the game's app states: it resolves the IGameEvents service, keeps one IGameResources
 * shared by every state, and finds the scene's UnitySceneBehaviour when the scene loads. Push and
 * pop animations are delegated to that behaviour when it implements IAnimationTransitionBehaviour,
 * and its button clicks, together with window open and close, are relayed through a static event
 * shared by all states.
 */
using System;
using System.Collections;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;

namespace Garrolor.Game
{
    public abstract class GarrolorState : UnityAppState
    {
        #region properties

        protected IGameEvents _analyticsGameEvents;
        /// <summary>
        /// Static, so the first state to read GameResources resolves it and every later state
        /// reuses that instance.
        /// </summary>
        private static IGameResources _gameResources;
        private UnitySceneBehaviour _stateBehaviour;

        public IGameResources GameResources
        {
            get { return _gameResources ?? (_gameResources = ResolveDependency<IGameResources>()); }
        }

        public IAppState ActiveSubstate
        {
            get { return SubstateManager.ActiveState; }
        }

        #endregion properties

        #region events

        public static event Action<ButtonClickId> ButtonClickEvent;

        #endregion events

        #region UnityAppState methods

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _analyticsGameEvents = ResolveDependency<IGameEvents>();
        }

        protected override void OnSceneLoaded(IUnityScene scene)
        {
            base.OnSceneLoaded(scene);

            _stateBehaviour = ContentManager.GetComponent<UnitySceneBehaviour>();

            var buttonClick = _stateBehaviour as IButtonClickEvent;
            if (buttonClick != null)
            {
                buttonClick.ButtonClickEvent += OnButtonClick;
            }
        }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);
            // Each push reports WindowOpen and each pop WindowClose on the shared event.
            OnButtonClick(ButtonClickId.WindowOpen);
        }

        protected override void OnPop()
        {
            base.OnPop();
            _analyticsGameEvents = null;
            OnButtonClick(ButtonClickId.WindowClose);

            var buttonClick = _stateBehaviour as IButtonClickEvent;
            if (buttonClick != null)
            {
                buttonClick.ButtonClickEvent -= OnButtonClick;
            }
        }

        #endregion UnityAppState methods

        #region push, pull methods

        protected sealed override IEnumerator PlayPushAnimation(PdaStackOperationId op)
        {
            var button = _stateBehaviour as IAnimationTransitionBehaviour;
            // Returning null means there is no animation to wait for, which also happens while
            // _stateBehaviour is still unset.
            return button == null ? null : button.PlayShowAnimation();
        }

        protected sealed override IEnumerator PlayPopAnimation(PdaStackOperationId op)
        {
            var button = _stateBehaviour as IAnimationTransitionBehaviour;
            return button == null ? null : button.PlayHideAnimation();
        }

        #endregion push, pull methods

        #region events calls

        public override string Name
        {
            get
            {
                var name = GetType().Name;
                // Trims from the last occurrence of State: ChooseResourceState gives
                // ChooseResource; a name starting with State is returned whole because index 0 is
                // not above 0.
                var index = name.LastIndexOf("State");

                return index > 0 ? name.Substring(0, index) : name;
            }
        }

        protected void OnButtonClick(ButtonClickId id)
        {
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent(id);
            }
        }

        #endregion events calls
    }
}
