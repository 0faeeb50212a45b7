/*
 * Substates report button clicks through a static event shared by all substates, separate from
 * GarrolorState's. The generic substate finds its TBehaviour in the content on push, listens for
 * its Close event to call the OnClose hook, and plays push and pop transitions through the
 * behaviour's Show and Hide coroutines.
 */
using System;
using System.Collections;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public abstract class GarrolorSubstate : UnityAppSubstate
    {
        #region events

        public static event Action<ButtonClickId> ButtonClickEvent;
        #endregion events

        #region methods

        protected void OnButtonClick(ButtonClickId id)
        {
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent(id);
            }
        }

        #endregion methods
    }

    public class GarrolorSubstate<TBehaviour> : GarrolorSubstate where TBehaviour : GarrolorSubstateBehaviour
    {
        #region variables
        protected IGameEvents _analyticsGameEvents;
        private TBehaviour _substateBehaviour;
        #endregion variables

        #region properties

        protected TBehaviour SubstateBehaviour
        {
            get { return _substateBehaviour; }
        }

        #endregion properties

        #region hooks

        /// <summary>
        /// Does nothing by default; subclasses override it to react when the behaviour raises
        /// Close.
        /// </summary>
        protected virtual void OnClose()
        {
        }

        #endregion hooks

        #region UnityAppState methods

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _analyticsGameEvents = ResolveDependency<IGameEvents>();
        }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);

            // Looked up after base.OnPush, and the animation methods and OnPop dereference it, so
            // the content must contain a TBehaviour.
            _substateBehaviour = ContentManager.GetComponent<TBehaviour>();
            _substateBehaviour.Close += OnClose;
        }

        protected override void OnPop()
        {
            base.OnPop();
            _analyticsGameEvents = null;
            _substateBehaviour.Close -= OnClose;
        }

        #endregion UnityAppState methods

        #region push, pull methods

        /// <summary>
        /// Show activates the behaviour's root before animating, so the substate's UI appears with
        /// the push.
        /// </summary>
        protected override IEnumerator PlayPushAnimation(PdaStackOperationId op)
        {
            return _substateBehaviour.Show();
        }

        protected override IEnumerator PlayPopAnimation(PdaStackOperationId op)
        {
            return _substateBehaviour.Hide();
        }

        #endregion push, pull methods
    }
}
