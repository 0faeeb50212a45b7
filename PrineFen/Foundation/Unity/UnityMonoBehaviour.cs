/*
 * Provides the base behaviours. AppTools and ResolveDependency look up the application services.
 * ResolveDependency first searches the containers of the UnityAppState objects above the
 * behaviour. UnityDisposableBehaviour runs its dispose hook once, until ResetDisposed rearms it.
 * UnityServiceManager gives services a name and an initialize hook.
 */
using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Base of the framework's and the game's behaviours: application services and dependency lookup.
    public abstract class UnityMonoBehaviour : MonoBehaviour
    {
        protected IUnityAppServices AppTools
        {
            // Resolved again on every read.
            get { return UnityUtility.ResolveService<IUnityAppServices>(); }
        }

        // Looks in the owning state's dependency container first, then in the application services.
        public virtual T ResolveDependency<T>() where T : class
        {
            // Walks from this object up to the scene root and checks every UnityAppState on the
            // way, nearest first. A substate's objects sit under the substate manager, which is a
            // child of the parent state, so they find that state's container.
            for (Transform t = transform; t != null; t = t.parent)
            {
                var state = t.GetComponent<UnityAppState>();
                if (state != null)
                {
                    T result = state.DependencyContainer.Resolve<T>();
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return UnityUtility.ResolveService<T>();
        }

        protected string Localized(string textId)
        {
            return textId.Localized();
        }
    }

    public abstract class UnityDisposableBehaviour : UnityMonoBehaviour, IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            // A second Dispose does nothing until ResetDisposed is called.
            if (!_disposed)
            {
                _disposed = true;
                Dispose(true);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected void ResetDisposed()
        {
            // Lets a pooled resource be disposed again after it has been handed out again.
            _disposed = false;
        }
    }

    // Base of the application services; created and registered by UnityUtility.CreateServiceManager.
    public abstract class UnityServiceManager : UnityMonoBehaviour, IServiceManager, INamedContext
    {
        public virtual string Name
        {
            get { return GetType().Name; }
        }

        internal void Initialize()
        {
            // OnInitialize runs only when this is called, not from any Unity message.
            OnInitialize();
        }

        protected virtual void OnInitialize()
        {
        }
    }
}
