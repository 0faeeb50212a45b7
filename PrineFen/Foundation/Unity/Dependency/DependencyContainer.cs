/*
 * Keeps one object per type key. A lookup tries the exact requested type first, then falls back to
 * any stored object that can be cast to it.
 */
using System;
using System.Collections.Generic;

namespace PrineFen.Foundation.Unity.Dependency
{
    // A state's own objects, found by UnityMonoBehaviour.ResolveDependency before the application services.
    public class DependencyContainer
    {
        private readonly Dictionary<Type, object> _items = new Dictionary<Type, object>();

        public void Register<T>(T instance) where T : class
        {
            // The key is the static type argument, not the instance's runtime type. Registering
            // the same T again replaces the earlier object.
            _items[typeof(T)] = instance;
        }

        public T Resolve<T>() where T : class
        {
            object item;
            if (_items.TryGetValue(typeof(T), out item))
            {
                // A null registered under T returns null here, without trying the fallback search.
                return item as T;
            }
            // The order of a dictionary's values is not specified, so when several objects fit T,
            // which one comes back is not fixed.
            foreach (object value in _items.Values)
            {
                var result = value as T;
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
