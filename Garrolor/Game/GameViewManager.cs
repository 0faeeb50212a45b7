/*
 * Keeps a set of GameView objects keyed by integer id, placing views in use under a views root and
 * recycling released ones under an inactive pool transform. Subclasses call Initialize first to
 * build both transforms, then add views through AddView or AddOrUpdateView, which take a pooled
 * view or build a new one and reset it with the id and argument. UpdateView only sets a flag; the
 * next FixedUpdate calls the subclass's UpdateViews, drops views it reports invisible and raises
 * OnChanged. While the manager is disabled or inactive, views are released instead, unless
 * CanReleaseViewsIfDisabled returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Object = System.Object;

namespace Garrolor.Game
{
    public abstract class GameViewManager : UnityDisposableBehaviour, IMvcView
    {
        [SerializeField, ReadOnlyField]
        private Transform _viewsRoot;

        [SerializeField, ReadOnlyField]
        private Transform _viewsPool;

        /// <summary>
        /// Views currently in use, by id; ReleaseView removes entries as views go back to the pool.
        /// </summary>
        private Dictionary<int, GameView> _views = new Dictionary<int, GameView>(64);
        /// <summary>
        /// Scratch list reused by the release methods so views can be disposed without changing
        /// _views while it is being enumerated.
        /// </summary>
        private List<GameView> _tmpViews = new List<GameView>(32);
        private Boolean _needUpdate;

        public Boolean Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        protected Transform ViewsRoot
        {
            get { return _viewsRoot; }
        }

        protected Transform ViewsPool
        {
            get { return _viewsPool; }
        }

        protected void Initialize()
        {
            _viewsRoot = CreateViewsRoot();
            _viewsPool = CreateViewsPool();
            // Keeping the pool inactive stops pooled views from receiving Update calls while they
            // wait for reuse.
            _viewsPool.gameObject.SetActive(false);
        }

        internal void ReleaseView(GameView view)
        {
            if (view != null)
            {
                _views.Remove(view.GetId());
                // Reparenting under the pool makes this view one that CreateView can pick up
                // again.
                view.ParentTransform = _viewsPool;
                OnViewRemoved(view);
            }
        }

        protected GameView AddOrUpdateView(Int32 viewId, Object arg)
        {
            GameView view;
            // An existing view keeps its state: arg is ignored and only a redraw in the view's
            // next Update is requested.
            if (_views.TryGetValue(viewId, out view))
            {
                view.UpdateView();
            }
            else
            {
                view = CreateView(viewId, arg);
            }
            return view;
        }

        protected GameView AddView(Int32 viewId, Object arg)
        {
            // Unlike AddOrUpdateView, an id already in use yields null rather than the existing
            // view.
            if (!_views.ContainsKey(viewId))
            {
                return CreateView(viewId, arg);
            }
            return null;
        }

        protected void ReleaseInvisibleViews()
        {
            _tmpViews.Clear();

            // Candidates are collected first and disposed afterwards, since GameView's dispose
            // override removes the view from _views through ReleaseView.
            foreach (var view in _views.Values)
            {
                // Locked views are kept even when the subclass reports them invisible.
                if (!view.IsLocked && !IsViewVisible(view))
                {
                    _tmpViews.Add(view);
                }
            }

            foreach (var view in _tmpViews)
            {
                view.Dispose();
            }
        }

        protected void ReleaseAllViews()
        {
            if (_views.Count > 0)
            {
                _tmpViews.Clear();
                _tmpViews.AddRange(_views.Values);
                // Disposing through the copy lets each view return itself to the pool; _views is
                // cleared afterwards so the table always ends empty.
                foreach (var view in _tmpViews)
                {
                    view.Dispose();
                }
                _tmpViews.Clear();
                _views.Clear();
            }
            else
            {
                _tmpViews.Clear();
            }
        }

        protected Dictionary<Int32, GameView>.ValueCollection GetViews()
        {
            return _views.Values;
        }

        protected GameView GetViewUnsafe(Int32 viewId)
        {
            // Throws KeyNotFoundException when the id is not in use; TryGetView is the checked
            // form.
            return _views[viewId];
        }

        protected Boolean TryGetView(Int32 viewId, out GameView view)
        {
            return _views.TryGetValue(viewId, out view);
        }

        protected Boolean ContainsView(Int32 viewId)
        {
            return _views.ContainsKey(viewId);
        }

        protected Boolean ContainsView(Object view)
        {
            // Searches the values linearly; an object that is not a GameView is tested as null.
            return _views.ContainsValue(view as GameView);
        }

        protected Int32 GetViewsCount()
        {
            return _views.Count;
        }

        protected virtual Transform CreateViewsRoot()
        {
            var go = new GameObject("Views");
            var transform = go.transform;
            transform.SetParent(this.transform, false);
            return transform;
        }

        protected virtual Transform CreateViewsPool()
        {
            var root = new GameObject("Pool");
            var transform = root.transform;
            transform.SetParent(this.transform, false);
            return transform;
        }

        protected virtual GameObject CreateViewGameObject()
        {
            return new GameObject(String.Empty);
        }

        /// <summary>
        /// The default treats every view as visible, so ReleaseInvisibleViews releases nothing
        /// unless a subclass overrides this.
        /// </summary>
        protected virtual Boolean IsViewVisible(GameView view)
        {
            return true;
        }

        protected abstract GameView CreateView(GameObject go);
        /// <summary>
        /// Returns true when invisible views should be released after the update.
        /// </summary>
        protected abstract Boolean UpdateViews();
        protected virtual Boolean CanReleaseViewsIfDisabled()
        {
            return true;
        }
        protected virtual void OnChanged()
        {
        }
        protected virtual void OnViewAdded(GameView view)
        {
        }
        protected virtual void OnViewRemoved(GameView view)
        {
        }

        /// <summary>
        /// Disabling the component returns all views to the pool unless a subclass opts out.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (CanReleaseViewsIfDisabled())
            {
                ReleaseAllViews();
            }
        }

        /// <summary>
        /// Flagged updates are applied here, at most once per fixed step, however many UpdateView
        /// calls came before.
        /// </summary>
        private void FixedUpdate()
        {
            if (_needUpdate)
            {
                _needUpdate = false;
                UpdateViewInternal();
            }
        }

        public void UpdateView()
        {
            // Requests made while enabled and active are deferred; otherwise views are released at
            // once and any pending flag is dropped.
            if (enabled && gameObject.activeInHierarchy)
            {
                _needUpdate = true;
            }
            else
            {
                if (CanReleaseViewsIfDisabled())
                {
                    _needUpdate = false;
                    ReleaseAllViews();
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _views.Values.GetEnumerator();
        }

        protected override void Dispose(Boolean disposing)
        {
            ReleaseAllViews();
        }

        private GameView CreateView(Int32 id, Object arg)
        {
            GameView view;

            // Reuses the first pooled child when there is one; otherwise the subclass builds a
            // view on a fresh GameObject. The pool must already exist, so Initialize has to run
            // before any view is added.
            if (_viewsPool.childCount > 0)
            {
                view = _viewsPool.GetChild(0).GetComponent<GameView>();
            }
            else
            {
                var go = CreateViewGameObject();
                view = CreateView(go);
            }

            view.ParentTransform = _viewsRoot;
            view.ResetView(this, id, arg);
            // Dictionary.Add throws on a duplicate id; both entry points check the id before
            // reaching here.
            _views.Add(id, view);
            OnViewAdded(view);
            return view;
        }

        private void UpdateViewInternal()
        {
            if (enabled && gameObject.activeInHierarchy)
            {
                if (UpdateViews())
                {
                    ReleaseInvisibleViews();
                }
                // OnChanged is raised after every enabled update, whether or not any views were
                // released.
                OnChanged();
            }
            else
            {
                if (CanReleaseViewsIfDisabled())
                {
                    ReleaseAllViews();
                }
            }
        }
    }
}
