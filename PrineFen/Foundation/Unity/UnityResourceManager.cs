/*
 * Hands out resources by type id. It reuses a pooled one if there is one; otherwise it asks the
 * factory for a new object and initializes its UnityResourceBehaviour with this manager and a new
 * id. ReleaseResource pools reusable resources under this object, disabled and reset, and disposes
 * the rest. InPool is set when a resource enters or leaves the pool.
 * UnityResourceBehaviour.Dispose reads that flag to decide between giving itself back and being
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Pools the reusable resources that its factory creates, by resource type.
    internal class UnityResourceManager : UnityServiceManager, IUnityResourceManager
    {
        /// <summary>
        /// One stack per type id, so the resource released last is the first handed out again.
        /// </summary>
        private readonly Dictionary<int, Stack<IUnityResource>> _pool = new Dictionary<int, Stack<IUnityResource>>();
        /// <summary>
        /// Ids increase across all types and start at 1. A reused resource keeps the id it was
        /// created with.
        /// </summary>
        private int _lastResourceId;

        public IUnityResourceFactory ResourceFactory { get; set; }

        public IUnityResource GetResource(int resourceTypeId)
        {
            return GetResource(resourceTypeId, typeof(IUnityResource));
        }

        // A new resource is the prefab's component of the type asked for.
        private IUnityResource GetResource(int resourceTypeId, System.Type type)
        {
            Stack<IUnityResource> pooled;
            if (_pool.TryGetValue(resourceTypeId, out pooled) && pooled.Count > 0)
            {
                IUnityResource resource = pooled.Pop();
                SetInPool(resource, false);
                // Release disabled the resource, so it is enabled again on reuse.
                resource.Enabled = true;
                return resource;
            }

            GameObject go = ResourceFactory.CreateResource(resourceTypeId);
            if (go == null)
            {
                // The factory can return null, and then so does this method.
                return null;
            }
            var created = go.GetComponent(type) as IUnityResource;
            // If the object has no component of the requested type, its UnityResourceBehaviour is
            // still initialized, but null is returned.
            var behaviour = created as UnityResourceBehaviour ?? go.GetComponent<UnityResourceBehaviour>();
            if (behaviour != null)
            {
                // The pre-increment makes the first id 1.
                behaviour.Initialize(this, resourceTypeId, ++_lastResourceId);
            }
            return created;
        }

        public T GetResource<T>(int resourceTypeId) where T : IUnityResource
        {
            return (T)GetResource(resourceTypeId, typeof(T));
        }

        // Keeps a reusable resource for later, disposes any other.
        public void ReleaseResource(IUnityResource resource)
        {
            if (resource.IsReusable)
            {
                Stack<IUnityResource> pooled;
                if (!_pool.TryGetValue(resource.TypeId, out pooled))
                {
                    _pool.Add(resource.TypeId, pooled = new Stack<IUnityResource>());
                }
                // InPool is set before the reset. A pooled UnityResourceBehaviour that is disposed
                // then destroys its object instead of coming back here.
                SetInPool(resource, true);
                resource.ResetToDefaults();
                resource.Enabled = false;
                // Pooled resources are parented under the manager's object.
                resource.ParentTransform = transform;
                pooled.Push(resource);
            }
            else
            {
                // For a UnityResourceBehaviour with IsReusable false, Dispose destroys its object.
                resource.Dispose();
            }
        }

        public void ClearResourcePool()
        {
            foreach (Stack<IUnityResource> pooled in _pool.Values)
            {
                // Each pooled behaviour has InPool set, so Dispose destroys it rather than
                // releasing it again.
                foreach (IUnityResource resource in pooled)
                {
                    resource.Dispose();
                }
            }
            // The emptied stacks are dropped as well, and new ones are made on the next release.
            _pool.Clear();
        }

        private static void SetInPool(IUnityResource resource, bool inPool)
        {
            var behaviour = resource as UnityResourceBehaviour;
            if (behaviour != null)
            {
                behaviour.InPool = inPool;
            }
        }

        public override string Name
        {
            // A fixed name, not the type name the base class would return.
            get { return "ResourceManager"; }
        }
    }
}
