/*
 * Gives a view a model of type T taken from the argument passed at reset; an argument of another
 * type leaves Model null.
 */
using System;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public abstract class GameView<T> : GameView, IMvcView<T>
        where T : class
    {
        private T _model;

        public T Model
        {
            get { return _model; }
        }

        protected override void OnReset(Object arg)
        {
            _model = arg as T;
        }

        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            _model = default(T);
        }
    }
}
