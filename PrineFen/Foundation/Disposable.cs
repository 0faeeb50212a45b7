/*
 * Disposable routes the public Dispose through the abstract Dispose(true) and then suppresses
 * finalization. DataEventArgs carries one value, set only at construction.
 */
using System;

namespace PrineFen.Foundation
{
    // Base of the disposable framework objects.
    public abstract class Disposable : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subclasses release their resources here. Dispose passes true.
        /// </summary>
        protected abstract void Dispose(bool disposing);
    }

    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
