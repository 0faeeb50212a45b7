/*
 * Creates the root stack's states. Each state is a child object named after its type, carrying a
 * component of that type, and it is initialized with this manager and its stack index.
 */
using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // The application's root state manager.
    internal class UnityAppStateManager : UnityAppStateManagerBase
    {
        protected override UnityAppStateBase CreateState(Type stateType, int stackIndex)
        {
            // IsSubclassOf is false for UnityAppState itself, so only derived types pass. A
            // UnityAppSubstate type is rejected too.
            if (!stateType.IsSubclassOf(typeof(UnityAppState)))
            {
                throw new ArgumentException(string.Format("Invalid argument type '{0}', {1} subclass expected",
                    stateType.Name, typeof(UnityAppState).Name),
                    "stateType");
            }

            var rootGO = gameObject.CreateChild(stateType.Name);
            var state = rootGO.AddComponent(stateType) as UnityAppState;
            state.Initialize(this, stackIndex);
            return state;
        }
    }
}
