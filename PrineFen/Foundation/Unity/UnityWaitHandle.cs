using System.Collections;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Represents asynchronous operation wait handle
    internal class UnityWaitHandle : IAsyncWaitHandle
    {
        private Coroutine _handle;

        public UnityWaitHandle(MonoBehaviour parentBehaviour, IEnumerator method)
        {
            // The coroutine starts at construction. WaitHandle exposes the wrapper so other
            // coroutines can yield on it.
            _handle = parentBehaviour.StartCoroutine(WaitInternal(parentBehaviour, method));
        }

        public UnityWaitHandle(MonoBehaviour parentBehaviour, Coroutine method)
        {
            _handle = parentBehaviour.StartCoroutine(WaitInternal(parentBehaviour, method));
        }

        // Gets a value indicating whether asynchronous operation has completed.
        public bool IsCompleted { get { return (_handle == null); } }

        // Gets a WaitHandle that is used to wait for an asynchronous operation to complete.
        public object WaitHandle { get { return _handle; } }

        private IEnumerator WaitInternal(MonoBehaviour parentBehaviour, IEnumerator method)
        {
            yield return parentBehaviour.StartCoroutine(method);
            // Cleared only after the inner work finishes. If the parent behaviour is disabled or
            // destroyed first, the coroutine stops and IsCompleted stays false.
            _handle = null;
        }

        private IEnumerator WaitInternal(MonoBehaviour parentBehaviour, Coroutine method)
        {
            // Waits on a coroutine that is already running rather than starting it.
            yield return method;
            _handle = null;
        }
    }
}
