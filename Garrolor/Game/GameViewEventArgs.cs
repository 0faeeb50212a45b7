/*
 * Event data holding one view; the setter is internal so a manager can reuse one instance across
 * events.
 */
using System;

namespace Garrolor.Game
{
    public class GameViewEventArgs<T> : EventArgs where T : class
    {
        public T View { get; internal set; }

        public GameViewEventArgs()
        {
        }

        public GameViewEventArgs(T view)
        {
            View = view;
        }
    }
}
