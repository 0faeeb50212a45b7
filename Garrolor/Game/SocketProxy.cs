/*
 * Keeps one WebSocket connection to the game server for a Unity scene and forwards its open,
 * close, error and message callbacks, which arrive on socket threads, to the main thread through
 * UnityUtility.RunOnMainThread. Initialize builds the URL and socket, and Connect must then be run
 * as a coroutine. Update closes the link when no frame has arrived within the disconnect timeout.
 * Close callbacks start a reconnect coroutine on the server API until too many closes happen
 * without an open in between. A small table maps request ids to response strings and is emptied
 * whenever the socket is dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using WebSocketSharp;

namespace Garrolor.Game
{
    internal class SocketProxy : UnityDisposableBehaviour, IServerSocket
    {
        /// <summary>
        /// Seconds ReconnectInternal waits before each connect attempt.
        /// </summary>
        private const int _reconnectInterval = 10;
        /// <summary>
        /// Number of closes allowed in a row, with no successful open between them, before
        /// reconnecting stops and the server API gets OnTransportError.
        /// </summary>
        private const int _maxReconnectAttempts = 3;

        [SerializeField, ReadOnlyField]
        private string _name;

        [SerializeField, ReadOnlyField]
        private string _url;

        [SerializeField, ReadOnlyField]
        private string _errorText;

        [SerializeField]
        private bool _logPingCalls;

        private WwwServerApi _serverApi;
        private WebSocket _socket;
        private Coroutine _reconnectCoroutine;
        /// <summary>
        /// Seconds since the last received frame, counted up in Update and reset in
        /// OnMessageInternal. Because EmitOnPing is set, server pings also reset it.
        /// </summary>
        private float _pingTimeout = 0f;
        private int _maxPingTimeout = 5;
        /// <summary>
        /// Counts closes since the last successful open and is reset in OnOpenInternal, so only
        /// consecutive failures add up.
        /// </summary>
        private int _failReconnectCounter;

        /// <summary>
        /// Request id to response; a null value means the id is reserved but has no answer yet.
        /// </summary>
        private Dictionary<int, string> _requests = new Dictionary<int, string>();
        /// <summary>
        /// Cleared by the public Close and after too many failed reconnects; a timeout close from
        /// Update leaves it set, so that close still reconnects.
        /// </summary>
        private bool _reconnectOnClose = true;

        private EventHandler _openHandler;
        private EventHandler<CloseEventArgs> _closeHandler;
        private EventHandler<ErrorEventArgs> _errorHandler;
        private EventHandler<WebSocketSharp.MessageEventArgs> _messageHandler;

        public event EventHandler OnOpen
        {
            add
            {
                _openHandler += value;
            }
            remove
            {
                _openHandler -= value;
            }
        }

        public event EventHandler<CloseEventArgs> OnClose
        {
            add
            {
                _closeHandler += value;
            }
            remove
            {
                _closeHandler -= value;
            }
        }

        public event EventHandler<ErrorEventArgs> OnError
        {
            add
            {
                _errorHandler += value;
            }
            remove
            {
                _errorHandler -= value;
            }
        }

        public event EventHandler<WebSocketSharp.MessageEventArgs> OnMessage
        {
            add
            {
                _messageHandler += value;
            }
            remove
            {
                _messageHandler -= value;
            }
        }

        public WebSocket Socket { get { return _socket; } }
        public string LastError { get { return _errorText; } }

        /// <summary>
        /// Returns one more than the largest id in use, for example 5 for ids {1, 4}, and 1 when
        /// the table is empty. Ids therefore start again at 1 after every close.
        /// </summary>
        public int NextRequestId
        {
            get
            {
                var maxId = 0;
                foreach (var id in _requests.Keys)
                {
                    if (id > maxId)
                        maxId = id;
                }

                return maxId + 1;
            }
        }

        public void Initialize(WwwServerApi serverApi, string token, WsInfo wsInfo)
        {
            _serverApi = serverApi;
            // Copies the inherited name, which is used only to tag log lines.
            _name = name;

            // the URL carries the session token: over TLS as the server API is
            var scheme = serverApi.MainServerUrl.StartsWith("https://") ? "wss" : "ws";
            // With no positive port the port part is left out, so the server's default port for
            // the scheme is used.
            if (wsInfo.WsPort > 0)
                _url = string.Format("{0}://{1}:{2}/?{3}", scheme, WwwServerApi.NormalizeServerUrl(wsInfo.WsAddress), wsInfo.WsPort, token);
            else
                _url = string.Format("{0}://{1}/?{2}", scheme, WwwServerApi.NormalizeServerUrl(wsInfo.WsAddress), token);

            // A non-positive value keeps the default of 5 seconds.
            if (wsInfo.WsDisconnectTimeout > 0)
                _maxPingTimeout = wsInfo.WsDisconnectTimeout;

            InitSocket();
        }

        /// <summary>
        /// The enumerator must be run as a coroutine. It finishes once the state leaves Connecting
        /// and does not tell whether the connection opened.
        /// </summary>
        public IEnumerator Connect()
        {
            return ConnectInternal();
        }

        public void Send(string text)
        {
            // Text is dropped without notice when no socket exists, for example while a reconnect
            // is pending.
            if (_socket != null)
                _socket.SendAsync(text, null);
        }

        /// <summary>
        /// Returns 0 when there is no socket; otherwise it reserves the id with a null response
        /// until SetResponse fills it.
        /// </summary>
        public int InitRequest()
        {
            if (_socket != null)
            {
                var id = NextRequestId;
                _requests.Add(id, null);

                return id;
            }

            return 0;
        }

        public void SetResponse(int id, string data)
        {
            // Adds or overwrites, so a response can be stored for an id that InitRequest never
            // reserved.
            if (_requests.ContainsKey(id))
                _requests[id] = data;
            else
                _requests.Add(id, data);
        }

        public string GetResponse(int id)
        {
            // A null result cannot tell an unknown id from one still awaiting its response.
            var response = default(string);
            if (_requests.TryGetValue(id, out response))
                return response;

            return null;
        }

        public void ReleaseResponse(int id)
        {
            _requests.Remove(id);
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (_socket != null && _socket.ReadyState == WebSocketState.Open)
            {
                _pingTimeout += Time.deltaTime;

                // Closing with NoStatus goes through the private Close, so handlers and
                // _reconnectOnClose stay intact and OnCloseInternal may start a reconnect.
                if (_pingTimeout > _maxPingTimeout)
                {
                    if (_serverApi != null)
                        _serverApi.Log(Log.LogLevel.Warn, "WebSocket.{0}({1}) connection timed out, closing. url: {2}", _name, _socket.GetHashCode(), _url);

                    Close(true, CloseStatusCode.NoStatus);
                }
            }
        }

        private void OnDestroy()
        {
            if (_socket != null)
            {
                // Unsubscribing first keeps the close callback of this final close from reaching a
                // destroyed object.
                _socket.OnOpen    -= OnOpenInternal;
                _socket.OnClose   -= OnCloseInternal;
                _socket.OnError   -= OnErrorInternal;
                _socket.OnMessage -= OnMessageInternal;
            }

            Close(true);
        }

        public string Url { get { return _url; } }

        public bool IsConnected
        {
            get { return _socket != null && _socket.IsAlive; }
        }

        public void Close(bool async)
        {
            // Stopping reconnects and dropping all subscribers before closing means the close
            // event of this socket is not passed on to anyone.
            _reconnectOnClose = false;

            _openHandler = null;
            _closeHandler = null;
            _errorHandler = null;
            _messageHandler = null;

            Close(async, CloseStatusCode.Normal);
        }

        public string Name { get { return _name; } }

        protected override void Dispose(bool disposing)
        {
            Close(true);
        }

        private void InitSocket()
        {
            _socket = new WebSocket(_url);
            _socket.Log.Level = LogLevel.Info;
            // Ping frames are raised as messages, which lets OnMessageInternal reset the timeout.
            _socket.EmitOnPing = true;

            _socket.OnOpen    += OnOpenInternal;
            _socket.OnClose   += OnCloseInternal;
            _socket.OnError   += OnErrorInternal;
            _socket.OnMessage += OnMessageInternal;
        }

        private void Close(bool async, CloseStatusCode closeCcode)
        {
            if (_reconnectCoroutine != null)
            {
                // Stops a pending reconnect so it cannot create a new socket after an explicit
                // close.
                _serverApi.StopCoroutine(_reconnectCoroutine);
                _reconnectCoroutine = null;
            }

            if (_socket != null)
            {
                if (async)
                    _socket.CloseAsync(closeCcode);
                else
                    _socket.Close(closeCcode);

                _pingTimeout = 0f;
                _requests.Clear();
                // Once _socket is null, OnCloseInternal no longer sees this socket as the current
                // one when its close event arrives later.
                _socket = null;
            }
        }

        private IEnumerator ConnectInternal()
        {
            if (_socket != null)
            {
                _serverApi.Log(Log.LogLevel.Extended, "WebSocket.{0}({1}) connecting to '{2}'", _name, _socket.GetHashCode(), _url);

                _socket.ConnectAsync();

                while (_socket != null && _socket.ReadyState == WebSocketState.Connecting)
                    yield return new WaitForSeconds(0.1f);
            }
        }

        private IEnumerator ReconnectInternal(float reconnectInterval)
        {
            // Keeps trying until a socket is alive. A close during an attempt sets _socket to
            // null, and the next pass then builds a fresh socket.
            while (_socket == null || !_socket.IsAlive)
            {
                yield return new WaitForSeconds(reconnectInterval);

                if (_socket == null)
                    InitSocket();

                _serverApi.Log(Log.LogLevel.Extended, "WebSocket.{0}({1}) reconnecting to '{2}'", _name, _socket.GetHashCode(), _url);

                _socket.ConnectAsync();

                while (_socket != null && _socket.ReadyState == WebSocketState.Connecting)
                    yield return new WaitForSeconds(1f);
            }

            _reconnectCoroutine = null;
        }

        private void PingThreadProc()
        {
            // Pings the current socket every 3 seconds, forever; results are logged only when
            // _logPingCalls is set.
            var sleepTime = new TimeSpan(0, 0, 3);

            while (true)
            {
                Thread.Sleep(sleepTime);

                if (_socket != null)
                {
                    var pong =_socket.Ping();

                    if (_logPingCalls)
                    {
                        if (pong)
                            _serverApi.Log(Log.LogLevel.Extended, "WebSocket.{0}({1}) ping", _name, _socket.GetHashCode());
                        else
                            _serverApi.Log(Log.LogLevel.Warn, "WebSocket.{0}({1}) ping timeout. url: {2}", _name, _socket.GetHashCode(), _url);
                    }
                }
            }
        }

        private void OnOpenInternal(object sender, EventArgs e)
        {
            UnityUtility.RunOnMainThread(() =>
            {
                if (_serverApi != null)
                {
                    // A successful open starts the failure count again from zero.
                    _failReconnectCounter = 0;
                    _serverApi.Log(Log.LogLevel.Extended, "WebSocket.{0}({1}) connection has been opened for '{2}'", _name, sender.GetHashCode(), _url);

                    if (_openHandler != null)
                        _openHandler(this, e);
                }
            });
        }

        private void OnCloseInternal(object sender, CloseEventArgs e)
        {
            UnityUtility.RunOnMainThread(() =>
            {
                // Only the current socket's close clears state; a socket already replaced or
                // closed by Close leaves the newer one untouched.
                if (_socket == sender)
                {
                    _requests.Clear();
                    _socket = null;
                }

                var s = sender as WebSocket;
                if (s != null)
                {
                    // Each socket is unsubscribed after it closes, because ReconnectInternal and
                    // Initialize attach handlers to every new socket.
                    s.OnOpen    -= OnOpenInternal;
                    s.OnClose   -= OnCloseInternal;
                    s.OnError   -= OnErrorInternal;
                    s.OnMessage -= OnMessageInternal;
                }

                if (_serverApi != null)
                {
                    if (e.Code == (ushort)CloseStatusCode.Normal)
                    {
                        _serverApi.Log(Log.LogLevel.Extended, "WebSocket.{0}({1}) connection has been closed ({2}). {3}. url: {4}", _name, sender.GetHashCode(), e.Code, e.Reason, _url);
                    }
                    else
                    {
                        _serverApi.Log(Log.LogLevel.Warn, "WebSocket.{0}({1}) connection has been closed unexpectedly ({2}): {3}. url: {4}", _name, sender.GetHashCode(), e.Code, e.Reason, _url);
                    }

                    // With a limit of 3, the first three closes in a row schedule a reconnect; the
                    // fourth disables reconnecting and reports a transport error.
                    _failReconnectCounter++;
                    if (_failReconnectCounter <= _maxReconnectAttempts)
                    {
                        // The null check keeps a close during an attempt from starting a second
                        // loop, while the running loop retries on its own.
                        if (_reconnectCoroutine == null && _reconnectOnClose)
                            _reconnectCoroutine = _serverApi.StartCoroutine(ReconnectInternal(_reconnectInterval));
                    }
                    else
                    {
                        _reconnectOnClose = false;
                        _serverApi.OnTransportError();
                    }

                    if (_closeHandler != null)
                        _closeHandler(this, e);
                }
            });
        }

        private void OnErrorInternal(object sender, ErrorEventArgs e)
        {
            // Set on the socket thread before marshaling, so LastError is updated even when the
            // handler runs later.
            _errorText = e.Message;

            UnityUtility.RunOnMainThread(() =>
            {
                if (_serverApi != null)
                {
                    _serverApi.Log(Log.LogLevel.Error, "WebSocket.{0}({1}) error: {2}. url: {3}", _name, sender.GetHashCode(), e.Message, _url);

                    if (_errorHandler != null)
                        _errorHandler(this, e);
                }
            });
        }

        private void OnMessageInternal(object sender, WebSocketSharp.MessageEventArgs e)
        {
            // Any frame, ping or not, proves the link is alive; only non-ping frames reach
            // subscribers.
            _pingTimeout = 0f;

            if (e.Type != Opcode.Ping)
            {
                UnityUtility.RunOnMainThread(() =>
                {
                    if (_serverApi != null)
                    {          
                        if (_messageHandler != null)
                            _messageHandler(this, e);
                    }
                });
            }
        }
    }
}
