/*
 * Declares events that track a manager's views of type T: per-view add and remove, plus a general
 * change.
 */
using System;

namespace Garrolor.Game {

    public interface IGameViewManagerEvents<T> where T : class, IGameView {
        event EventHandler Changed;
        event EventHandler<GameViewEventArgs<T>> ViewAdded;
        event EventHandler<GameViewEventArgs<T>> ViewRemoved;
    }

}
