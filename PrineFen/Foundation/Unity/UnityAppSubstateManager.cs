/*
 * Runs the state stack for the substates of one app state, creating each substate as a component
 * on a new child object of this manager. Initialize must set the parent state before CreateState
 * or Name are used, since both read it.
 */
using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    internal class UnityAppSubstateManager : UnityAppStateManagerBase
    {
        private UnityAppState _parentState;

        internal void Initialize(UnityAppState parentState)
        {
            _parentState = parentState;
        }

        protected override UnityAppStateBase CreateState(Type stateType, int stackIndex)
        {
            // Only UnityAppSubstate subclasses are accepted, so the cast below cannot yield null.
            if (!stateType.IsSubclassOf(typeof(UnityAppSubstate)))
            {
                throw new ArgumentException(string.Format("Invalid argument type '{0}', {1} subclass expected",
                    stateType.Name, typeof(UnityAppSubstate).Name),
                    "stateType");
            }

            if (stackIndex < 0)
            {
                throw new ArgumentException("Stack index should have non-negative value", "stackIndex");
            }

            var rootGO = gameObject.CreateChild(string.Empty);
            var sub = rootGO.AddComponent(stateType) as UnityAppSubstate;
            sub.Initialize(this, stackIndex, _parentState);
            return sub;
        }

        #region INamedContext Members

        public override string Name { get { return _parentState.Name + ".SubstateManager"; } }

        #endregion
    }
}
