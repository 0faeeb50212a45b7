/*
 * Two request types built on ServerApiRequest: a generic one that holds a typed result object, and
 * one that sends its call over a SocketProxy instead of a web request.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    internal abstract class ServerApiRequest<T> : ServerApiRequest, IServerRequest<T>
        where T : class, new()
    {
        protected T _result;

        protected ServerApiRequest(WwwServerApi serverApi, string requestName, string requestUrl, T result = null)
            : base(serverApi, requestName, requestUrl)
        {
            // With no result passed in, a fresh T comes from the new() constraint, so _result is
            // never null after construction.
            if (result == null)
                _result = new T();
            else
                _result = result;
        }

        public T Result
        {
            get
            {
                // Result goes through the base CheckStatus before handing back the object.
                CheckStatus();
                return _result;
            }
        }
    }

    internal class SocketServerMessage : ServerApiRequest
    {
        private readonly SocketProxy _socket;

        public SocketServerMessage(WwwServerApi serverApi, SocketProxy socket, string methodName, string serverUrl, string url)
            : base(serverApi, methodName, serverApi.GetWwwUrl(serverUrl, url))
        {
            _socket = socket;
        }

        public override float Progress
        {
            // The socket send reports no partial progress, so this stays 0.
            get { return 0f; }
        }

        /// <summary>
        /// Sends at once and returns null instead of a coroutine body. A successful send sets
        /// status WaitHandle with empty text; a failed one sets Error with "&lt;name&gt; socket
        /// error". The state is logged in both cases.
        /// </summary>
        protected override System.Collections.IEnumerator ExecuteInternal()
        {
            //------------------------------------------
            // Send request
            if (_serverApi.SendSocketRequest(_socket, _name, _url, 0, _params) == true)
            {
                _status = AsyncOperationStatusId.WaitHandle;
                _statusText = string.Empty;
            }
            else
            {
                _status = AsyncOperationStatusId.Error;
                _statusText = string.Format("{0} socket error", _name);
            }

            _serverApi.LogRequestState(this);
            //------------------------------------------

            return null;
        }
    }
}
