// Part of the plain stand-in for the Unity engine (not Unity's code).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // Only listeners added from code: there are no serialized (persistent) ones. Invoke runs the listeners in the
    // order they were added, over a copy, so a listener may add or remove listeners.
    public abstract class UnityEventBase
    {
        public void RemoveAllListeners()
        {
            ClearListeners();
        }

        internal abstract void ClearListeners();
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            _listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray())
            {
                call();
            }
        }

        internal override void ClearListeners()
        {
            _listeners.Clear();
        }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            _listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            _listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in _listeners.ToArray())
            {
                call(arg0);
            }
        }

        internal override void ClearListeners()
        {
            _listeners.Clear();
        }
    }
}
