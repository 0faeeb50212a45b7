/*
 * Sends one call over a socket proxy and polls for its reply in a coroutine. An id from the proxy
 * ties the outgoing call to its response. The reply text is deserialized through the server API
 * just like an HTTP reply, and then the response slot is released.
 */
namespace Garrolor.Game
{
    using System.Collections;
    using UnityEngine;
    using PrineFen.Foundation;
    internal class SocketServerRequest<T> : ServerApiRequest<T>
        where T : class, new()
    {
        private const float _statusCheckTimeout = 0.03f; // seconds
        private const float _maxWaitTimeout = 20f; //seconds

        private readonly SocketProxy _socket;

        public SocketServerRequest(WwwServerApi serverApi, SocketProxy socket, string methodName, string serverUrl, string url, T result = null) :
            base(serverApi, methodName, serverApi.GetWwwUrl(serverUrl, url), result)
        {
            _socket = socket;
        }

        public override float Progress
        {
            // Socket calls report no progress, so this is always 0.
            get { return 0.0f; }
        }

        protected override IEnumerator ExecuteInternal()
        {
            var id = _socket.InitRequest();
            // A non-positive id or a failed send fails the request at once, without any waiting.
            if (id > 0 && _serverApi.SendSocketRequest(_socket, _name, _url, id, _params))
            {
                var waitTime = 0.0f; 
                var responseData = _socket.GetResponse(id);
                while (responseData == null)
                {
                    // waitTime adds the requested 0.03 s per poll rather than measured time, so
                    // about 667 polls pass before the 20 s limit is exceeded, and the real wait
                    // can be longer.
                    yield return new WaitForSeconds(_statusCheckTimeout);
                    waitTime += _statusCheckTimeout;
                    if (waitTime > _maxWaitTimeout)
                    {
                        TransportStatusText = "Timed out";
                        _status = AsyncOperationStatusId.Failed;
                        _statusText = $"{_name} error: {TransportStatusText}";
                        break;
                    }

                    responseData = _socket.GetResponse(id);
                }

                // Null here means the loop timed out; the failure is already recorded, so only the
                // response slot is released.
                if (responseData != null)
                {
                    _serverApi.LogResponse(Name, responseData);

                    var asyncArgs = new BackgroundDeserializationArgs(Name, responseData, _result);
                    yield return _serverApi.DeserializeResponseAsync(ThreadId.Socket, asyncArgs);

                    _dataContext = asyncArgs.DataContext;
                    if (asyncArgs.IsSuccessful)
                    {
                        _status = AsyncOperationStatusId.Completed;
                        _statusText = string.Empty;
                    }
                    else
                    {
                        _status = AsyncOperationStatusId.Failed;
                        _statusText = $"{_name} response error: {_dataContext.Error}";
                    }
                }

                _socket.ReleaseResponse(id);
            }
            else
            {
                _status = AsyncOperationStatusId.Failed;
                _statusText = $"{_name} socket error";
            }

            _serverApi.LogRequestState(this);
        }
    }
}
