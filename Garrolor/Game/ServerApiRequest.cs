/*
 * Common base for one-shot server requests. Execute moves the request from Literal to
 * WaitingForCompletion and starts the subclass's ExecuteInternal as a coroutine on the server API.
 * The subclass sets the status, status text, transport text and data context as it finishes.
 * Callers wait on WaitHandle and then check IsCompleted or Status, and CheckStatus turns an
 * unfinished or failed request into an exception.
 */
namespace Garrolor.Game
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using UnityEngine;
    using PrineFen.Foundation;
    internal abstract class ServerApiRequest : IServerRequest
    {
        protected readonly WwwServerApi _serverApi;
        protected readonly string _url;
        protected readonly string _name;
        protected ServerDataContext _dataContext;
        protected Coroutine _waitHandle;
        protected AsyncOperationStatusId _status;
        /// <summary>
        /// Created on the first AddParam and left null for requests without parameters, which
        /// HttpServerRequest treats as a plain call.
        /// </summary>
        protected Dictionary<string, string> _params;

        protected string _statusText = string.Empty;

        protected ServerApiRequest(WwwServerApi serverApi, string requestName, string requestUrl)
        {
            _serverApi = serverApi;
            _name = requestName;
            _url = requestUrl;
        }

        protected abstract IEnumerator ExecuteInternal();

        public IServerRequest Execute()
        {
            if (_status == AsyncOperationStatusId.Literal)
            {
                // Set before the coroutine starts, because StartCoroutine runs the subclass body
                // up to its first yield at once, and a status set there must not be overwritten
                // afterwards.
                _status = AsyncOperationStatusId.WaitingForCompletion;

                if (ExecuteInternal() != null)
                {
                    _waitHandle = _serverApi.StartCoroutine(ExecuteInternal());
                }

                return this;
            }
            else
            {
                throw new InvalidOperationException("The request cannot be executed more than once");
            }
        }

        public virtual void AddParam(string paramName, string paramValue)
        {
            if (_params == null)
            {
                _params = new Dictionary<string, string>();
            }

            // Dictionary.Add throws on a repeated name. Parameters must be added before Execute,
            // since the subclass reads them as soon as its coroutine begins.
            _params.Add(paramName, paramValue);
        }

        protected void CheckStatus()
        {
            // Returns normally only for statuses other than Failed, WaitingForCompletion and
            // Literal, which makes it a guard before reading a result.
            if (Status == AsyncOperationStatusId.Failed)
            {
                throw new InvalidOperationException(ToString());
            }

            if (Status == AsyncOperationStatusId.WaitingForCompletion)
            {
                throw new InvalidOperationException("Request is not complete yet. Use yield statement to wait for it to end");
            }

            if (Status == AsyncOperationStatusId.Literal)
            {
                throw new InvalidOperationException("Request is not complete yet. Use Execute method to start it");
            }
        }

        #region IWwwRequest properties
        public abstract float Progress { get; }

        /// <summary>
        /// Gets transport error status text
        /// </summary>
        public string TransportStatusText { get; protected set; }

        public long Timestamp
        {
            // Reads the data context, which the subclasses store only after a response has been
            // deserialized.
            get { return _dataContext.Timestamp; }
        }
        #endregion 

        #region IAsyncWaitHandle properties
        public object WaitHandle
        {
            // Holds the Coroutine from StartCoroutine, so yielding on it waits for ExecuteInternal
            // to end; it is null before Execute.
            get { return _waitHandle; }
        }
        #endregion

        #region IAsyncOperation properties
        public AsyncOperationStatusId Status
        {
            get { return _status; }
        }

        public string StatusText
        {
            get { return _statusText; }
        }
        #endregion

        #region IAsyncOperationWaiter properties
        public bool IsCompleted
        {
            // Failed also counts as completed, so use IsCompletedSuccessfully to tell the two
            // outcomes apart.
            get { return Status == AsyncOperationStatusId.Completed || Status == AsyncOperationStatusId.Failed; }
        }

        public bool IsCompletedSuccessfully
        {
            get { return Status == AsyncOperationStatusId.Completed; }
        }
        #endregion

        #region INamedContext properties
        public string Name
        {
            get { return _name; }
        }
        #endregion
    }
}
