using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Base of the prefab behaviours that the resource manager creates, pools and hands out again.
    // Disposing a resource of the manager gives it back to the manager (reusable ones go to its pool),
    // any other resource is destroyed.
    public abstract class UnityResourceBehaviour : UnityGameViewBehaviour, IUnityResource
    {
        /// <summary>
        /// Set by Initialize; null for objects not created through a resource manager, which are
        /// destroyed on Dispose.
        /// </summary>
        private UnityResourceManager _manager;
        private int _id;
        private int _typeId;
        /// <summary>
        /// -1 means not yet recorded; Initialize or the first DefaultLayer read records the current
        /// layer.
        /// </summary>
        private int _defaultLayer = -1;

        internal bool InPool { get; set; }

        internal void Initialize(UnityResourceManager manager, int typeId, int id)
        {
            _manager = manager;
            _typeId = typeId;
            _id = id;
            _defaultLayer = gameObject.layer;
        }

        public int Id
        {
            get { return _id; }
        }

        public int TypeId
        {
            get { return _typeId; }
        }

        public virtual string TypeName
        {
            get { return GetType().Name; }
        }

        public virtual bool IsReusable
        {
            get { return true; }
        }

        // The layer of the resource when it was created.
        protected int DefaultLayer
        {
            get
            {
                if (_defaultLayer < 0)
                {
                    _defaultLayer = gameObject.layer;
                }
                return _defaultLayer;
            }
        }

        public virtual void ResetToDefaults()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // InPool is checked so that disposing an already pooled resource, as ClearResourcePool
            // does, destroys it instead of pooling it twice.
            if (_manager != null && IsReusable && !InPool)
            {
                _manager.ReleaseResource(this);
                // Clears the disposed flag, so the resource can be disposed again after it is
                // handed out from the pool.
                ResetDisposed();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
