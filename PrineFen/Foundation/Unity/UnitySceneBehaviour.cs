/*
 * Gives scene MonoBehaviours an owner object. Dependency lookups go to the owner when it is a
 * UnityMonoBehaviour and use the normal lookup otherwise. The generic form exposes the owner as a
 * typed app state.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public class UnitySceneBehaviour : UnityMonoBehaviour
    {
        public virtual void OnStart()
        {
        }

        public override T ResolveDependency<T>()
        {
            UnityMonoBehaviour mb = (Owner as UnityMonoBehaviour);
            if (mb != null)
                return mb.ResolveDependency<T>();

            return base.ResolveDependency<T>();
        }

        internal object Owner { get; set; }
    }

    public abstract class UnitySceneBehaviour<TState> : UnitySceneBehaviour
        where TState : UnityAppState
    {
        public TState ParentState
        {
            // Null when Owner is unset or is not a TState.
            get { return Owner as TState; }
        }
    }
}
