/*
 * Status moves from Pending to Executing when Start runs, then to a completed state when Execute
 * calls Success or Fail. WaitHandle is the Unity coroutine, so a caller that yields it resumes
 * when Execute ends.
 */
using System.Collections;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // An asynchronous operation run as a coroutine of its owner; Execute ends it with Success() or Fail().
    public abstract class UnityAsyncOperation : IAsyncOperation, IAsyncWaitHandle, INamedContext
    {
        #region Data

        private readonly string _name;
        /// <summary>
        /// Stays Pending until Start is called.
        /// </summary>
        private AsyncOperationStatusId _status = AsyncOperationStatusId.Pending;
        private string _statusText = string.Empty;
        private Coroutine _handle;

        #endregion

        protected UnityAsyncOperation(string name)
        {
            _name = name;
        }

        public void Start(MonoBehaviour owner)
        {
            // The status is set before StartCoroutine, which runs Execute up to its first yield at
            // once. A Success or Fail in that first step is therefore not overwritten.
            _status = AsyncOperationStatusId.Executing;
            _handle = owner.StartCoroutine(Execute());
        }

        public void Success()
        {
            _status = AsyncOperationStatusId.CompletedSuccessfully;
        }

        public void Fail(string error)
        {
            _statusText = error;
            _status = AsyncOperationStatusId.CompletedWithError;
        }

        protected abstract IEnumerator Execute();

        #region IAsyncOperation Members

        public bool IsCompleted
        {
            // If Execute ends without calling Success or Fail, the operation never reports
            // completion.
            get { return _status == AsyncOperationStatusId.CompletedSuccessfully || _status == AsyncOperationStatusId.CompletedWithError; }
        }

        public bool IsCompletedSuccessfully { get { return _status == AsyncOperationStatusId.CompletedSuccessfully; } }

        /// <summary>
        /// Progress is only 0 or 1 unless a subclass overrides it.
        /// </summary>
        public virtual float Progress { get { return IsCompleted ? 1f : 0f; } }

        public AsyncOperationStatusId Status { get { return _status; } }

        public string StatusText { get { return _statusText; } }

        /// <summary>
        /// Null before Start.
        /// </summary>
        public object WaitHandle { get { return _handle; } }

        public string Name { get { return _name; } }

        #endregion
    }
}
