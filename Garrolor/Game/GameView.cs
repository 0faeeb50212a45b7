/*
 * Pooled visual element owned by a GameViewManager. The manager calls ResetView when it takes the
 * view into use, and the subclass draws itself at once through OnUpdate. Later redraws are
 * requested with UpdateView and run once in the next Update. Disposing hands the view back to its
 * manager.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Object = System.Object;

namespace Garrolor.Game
{
    [SelectionBase]
    public abstract class GameView : UnityGameViewBehaviour, IGameView
    {
        [SerializeField, ReadOnlyField]
        private GameViewManager _viewManager;

        [SerializeField, ReadOnlyField]
        private Int32 _id;

        /// <summary>
        /// Set by UpdateView and consumed in Update, so several requests within one frame cause a
        /// single OnUpdate.
        /// </summary>
        private Boolean _needUpdate;

        internal void ResetView(GameViewManager viewManager, Int32 id, Object arg)
        {
            _viewManager = viewManager;
            _id = id;
            ResetDisposed();
            OnReset(arg);
            OnUpdate();
        }

        internal Int32 GetId()
        {
            return _id;
        }

        protected GameViewManager GetViewManager()
        {
            return _viewManager;
        }

        public virtual Boolean IsLocked
        {
            get { return false; }
        }

        protected abstract void OnReset(Object arg);
        protected abstract void OnUpdate();
        protected virtual void OnFrameUpdate()
        {
        }

        private void Update()
        {
            if (_needUpdate)
            {
                OnUpdate();
                _needUpdate = false;
            }
            OnFrameUpdate();
        }

        public void UpdateView()
        {
            _needUpdate = true;
        }

        /// <summary>
        /// Hands the view back to its manager, which drops its id entry and moves it under the
        /// pool; the id is then cleared.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            _viewManager.ReleaseView(this);
            _viewManager = null;
            _id = 0;
        }
    }
}
