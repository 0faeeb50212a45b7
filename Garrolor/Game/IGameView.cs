/*
 * A view that reports whether it is locked, a typed form of it, and a manager that raises view
 * events, counts its views, tests membership and lists them.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public interface IGameView : IView
    {
        Boolean IsLocked { get; }
    }

    public interface IGameView<T> : IGameView
    {
    }

    public interface IGameViewManager<T> : IGameViewManagerEvents<T>, IEnumerable<T>
        where T : class, IGameView
    {
        Int32 Count { get; }
        Boolean IsEmpty { get; }

        Boolean Contains(T view);
        T[] ToArray();
    }
}
