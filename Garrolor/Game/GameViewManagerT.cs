/*
 * Adds typed events and collection access on top of GameViewManager, casting each stored GameView
 * to T. The base hooks OnChanged, OnViewAdded and OnViewRemoved are turned into the Changed,
 * ViewAdded and ViewRemoved events.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public abstract class GameViewManager<T> : GameViewManager, IGameViewManager<T>
        where T : class, IGameView
    {
        private EventHandler _viewsUpdated;
        private EventHandler<GameViewEventArgs<T>> _viewAdded;
        private EventHandler<GameViewEventArgs<T>> _viewRemoved;
        /// <summary>
        /// A single args object is shared by ViewAdded and ViewRemoved and overwritten on each
        /// event, so handlers should read View during the call rather than keep the object.
        /// </summary>
        private GameViewEventArgs<T> _eventArgs = new GameViewEventArgs<T>();

        protected override void OnChanged()
        {
            if (_viewsUpdated != null)
            {
                _viewsUpdated(this, EventArgs.Empty);
            }
        }

        protected override void OnViewAdded(GameView view)
        {
            if (_viewAdded != null)
            {
                // A view that is not a T is reported with a null View.
                _eventArgs.View = view as T;
                _viewAdded(this, _eventArgs);
            }
        }

        protected override void OnViewRemoved(GameView view)
        {
            if (_viewRemoved != null)
            {
                _eventArgs.View = view as T;
                _viewRemoved(this, _eventArgs);
            }
        }

        public event EventHandler Changed
        {
            add { _viewsUpdated += value; }
            remove { _viewsUpdated -= value; }
        }

        public event EventHandler<GameViewEventArgs<T>> ViewAdded
        {
            add { _viewAdded += value; }
            remove { _viewAdded -= value; }
        }

        public event EventHandler<GameViewEventArgs<T>> ViewRemoved
        {
            add { _viewRemoved += value; }
            remove { _viewRemoved -= value; }
        }

        public Int32 Count
        {
            get { return GetViewsCount(); }
        }

        public bool IsEmpty
        {
            get { return GetViewsCount() == 0; }
        }

        public Boolean Contains(T item)
        {
            return ContainsView(item);
        }

        public T[] ToArray()
        {
            // Sized from the current count; items come in the dictionary's value order, which is
            // not guaranteed to match the order views were added.
            var array = new T[GetViewsCount()];
            var i = 0;
            foreach (var view in GetViews())
            {
                array[i++] = view as T;
            }
            return array;
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var view in GetViews())
            {
                yield return view as T;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are cleared before the base releases the views, so removals during disposal
            // find no ViewRemoved subscribers.
            _viewsUpdated = null;
            _viewAdded = null;
            _viewRemoved = null;
            base.Dispose(disposing);
        }
    }
}
