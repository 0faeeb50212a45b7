/*
 * Runs one server call over UnityWebRequest in a coroutine and turns the reply into a status and a
 * result. Asset bundle replies are taken straight from the download handler, and text replies go
 * to the server API for background deserialization into the supplied result object. An HTTP error
 * marks the request failed and notifies the server API. Either way the web request is disposed and
 * its state logged at the end.
 */
namespace Garrolor.Game
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Networking;
    using PrineFen.Foundation;
    internal class HttpServerRequest<T> : ServerApiRequest<T>
        where T : class, new()
    {
        /// <summary>
        /// Hash and CRC are set only by the second constructor and are used only when T is
        /// AssetBundle.
        /// </summary>
        private string _hash;
        private uint _crc;
        private UnityWebRequest _www;

        public HttpServerRequest(WwwServerApi serverApi, string methodName, string serverUrl, string methodUrl, T result = null) :
            base(serverApi, methodName, serverApi.GetWwwUrl(serverUrl, methodUrl), result)
        {
        }

        public HttpServerRequest(WwwServerApi serverApi, string methodName, string serverUrl, string methodUrl, string hash, uint crc) :
            base(serverApi, methodName, serverApi.GetWwwUrl(serverUrl, methodUrl), default(T))
        {
            _hash = hash;
            _crc = crc;
        }

        public override float Progress
        {
            // Reports 0 until ExecuteInternal has created the web request.
            get { return _www?.downloadProgress ?? 0.0f; }
        }

        protected override IEnumerator ExecuteInternal()
        {
            // Parameters take priority, so a request with any AddParam values uses the parameter
            // overload even when T is AssetBundle.
            if (_params != null)
            {
                _www = _serverApi.CreateWww(Name, _url, _params);
            }
            else if (typeof (T) == typeof(AssetBundle))
            {
                _www = _serverApi.CreateWww(Name, _url, _hash, _crc);
            }
            else
            {
                _www = _serverApi.CreateWww(Name, _url);
            }

            yield return _www.Send();
            // The branch follows the handler that was actually created rather than T; bundle
            // replies are binary, so only the file name and downloaded byte count are logged.
            if (_www.downloadHandler is DownloadHandlerAssetBundle)
            {
                var lastSlashIndex = _www.url.LastIndexOf('/');
                // For example, a URL ending in /assetbundles/ui gives the name ui, and a URL with
                // no slash gives an empty name.
                var name = lastSlashIndex >= 0 ? _www.url.Substring(lastSlashIndex + 1) : string.Empty;
                _serverApi.LogResponse(Name, $"<AssetBundle Name='{name}', Size={_www.downloadedBytes}>");
                if (string.IsNullOrEmpty(_www.error))
                {
                    _result = (_www.downloadHandler as DownloadHandlerAssetBundle).assetBundle as T;
                    _status = AsyncOperationStatusId.Completed;
                    _statusText = string.Empty;
                }
                else
                {
                    TransportStatusText = _www.error;
                    _status = AsyncOperationStatusId.Failed;
                    _statusText = $"{_name} HTTP error: {_www.error}";

                    _serverApi.OnTransportError();
                }
            }
            else
            {
                _serverApi.LogResponse(Name, _www.downloadHandler.text);
                if (string.IsNullOrEmpty(_www.error))
                {
                    // A request built without a result object, such as one from the hash-and-CRC
                    // constructor, fails here instead of deserializing.
                    if (_result != null)
                    {
                        var asyncArgs = new BackgroundDeserializationArgs(Name, _www.downloadHandler.text, _result);
                        yield return _serverApi.DeserializeResponseAsync(ThreadId.Http, asyncArgs);

                        // The data context is stored before the status is set, so Timestamp and
                        // the error text are available for both outcomes.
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
                    else
                    {
                        _status = AsyncOperationStatusId.Failed;
                        _statusText = $"{_name} error: Invalid data reference";
                    }
                }
                else
                {
                    TransportStatusText = _www.error;
                    _status = AsyncOperationStatusId.Failed;
                    _statusText = $"{_name} HTTP error: {_www.error}";

                    _serverApi.OnTransportError();
                }
            }

            // Results have already been read from the download handler, which has to happen before
            // the request is disposed.
            _www.Dispose();
            _serverApi.LogRequestState(this);
        }
    }
}
