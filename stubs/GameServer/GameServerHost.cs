// Plain stand-in for the game server (not the real server): Kestrel on 127.0.0.1 answering the client's
// form POSTs with the envelope {success, timestamp, data}, the assets manifest and bundle, and two WebSockets
// (main on Port for push events, chat on ChatPort for the chat requests) kept alive with WebSocket pings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Linq;
using System.Threading.Tasks;
using Garrolor.Game.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SimpleJSON;

namespace Garrolor.GameServer
{
    public sealed class GameServerHost : IDisposable
    {
        public const string Address = "127.0.0.1";
        public const string BundleName = "shared";

        private readonly object _lock = new object();
        private readonly List<Socket> _sockets = new List<Socket>();
        private World _world;
        private Handlers _handlers;
        private WebApplication _app;

        private GameServerHost(int port, int chatPort)
        {
            Port = port;
            ChatPort = chatPort;
        }

        public int Port { get; }
        public int ChatPort { get; }
        public string MainUrl { get { return "http://" + Address + ":" + Port + "/api"; } }
        public string ResourcesUrl { get { return "http://" + Address + ":" + Port + "/res"; } }

        // Test switches. LoginError: when set, both logins answer success:false with this message.
        // ClientOutdated: the logins answer clientVersion 99.0.0, which the client reports as error.client_outdate.
        // ExitWorldError: when set, leaving the world answers success:false with this message.
        public string LoginError { get; set; }
        public bool ClientOutdated { get; set; }
        public string ExitWorldError { get; set; }

        // NewPlayer: the player is in no world (state NotInWorld, so the main login answers no world URL) and has
        // tutorial progress 0, as the world file's "state" and "tutorialProgress" of the player would say.
        public bool NewPlayer
        {
            set
            {
                lock (_lock)
                {
                    _world.Player.State = value ? Garrolor.Game.UserStateId.NotInWorld : Garrolor.Game.UserStateId.Normal;
                    _world.Player.TutorialProgress = value ? 0 : 10;
                }
            }
        }

        // WorldEntryState: the state a world login gives a player who is in no world (Normal; New: the realm is yet to be
        // created, as a tutorial world's first scenario has it).
        public Garrolor.Game.UserStateId WorldEntryState { get; set; } = Garrolor.Game.UserStateId.Normal;

        // Notifications: the player's offline notifications (the world file's "notifications"): the main login answers
        // them until they are cleared; while they hold Maintenance, the world login answers only that and lets nobody in.
        public Garrolor.Game.UserNotificationId[] Notifications
        {
            set
            {
                lock (_lock)
                {
                    _world.Notifications = new List<Garrolor.Game.UserNotificationId>(value ?? new Garrolor.Game.UserNotificationId[0]);
                }
            }
        }

        // The feedback texts sent to this server (the ServerApi.ServerUrl setting points the feedback here).
        public string[] Feedback
        {
            get
            {
                lock (_lock)
                {
                    return _world.Feedback.ToArray();
                }
            }
        }

        // Finishes the world: the player's reward for its rank, the WorldFinished event and the offline notification.
        public void FinishWorld()
        {
            ChangeWorld(_handlers.FinishWorld);
        }

        // Changes the world's player as the world's course would (its level, its state) and pushes the changed user.
        public void ChangePlayer(Action<Garrolor.Game.UserInfoData> change)
        {
            ChangeWorld(() => _handlers.ChangePlayer(change));
        }

        // The recipients of the player's pending diplomacy offers answer them (accepted or rejected) and the changes are pushed.
        public void AnswerOffers(bool accepted)
        {
            ChangeWorld(() => _handlers.AnswerOffers(accepted));
        }

        // The group's route or capture ends as its time would end it (the stand-in has no timers): the group on the route's
        // last tile, the captured tile the group owner's; the changes are pushed.
        public void EndGroupTask(int groupId)
        {
            ChangeWorld(() => _handlers.EndGroupTask(groupId));
        }

        public static string DefaultWorldFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "world.json"); }
        }

        public static GameServerHost Start(int port, string worldFile = null, int chatPort = 0)
        {
            var host = new GameServerHost(port, chatPort > 0 ? chatPort : port + 1);
            host._world = World.Load(worldFile ?? DefaultWorldFile);
            host._handlers = new Handlers(host, host._world, host.Queue);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.Configure<HostOptions>(options => options.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, host.Port);
                options.Listen(IPAddress.Loopback, host.ChatPort);
            });
            host._app = builder.Build();
            host._app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(1), KeepAliveTimeout = TimeSpan.FromSeconds(60) });
            host._app.Run(host.HandleAsync);
            host._app.StartAsync().GetAwaiter().GetResult();
            host._sender = Task.Run(host.SendLoopAsync);
            return host;
        }

        // Blocks until Ctrl+C or a stop signal (SIGTERM).
        public void WaitForShutdown()
        {
            _app.WaitForShutdown();
        }

        public void Dispose()
        {
            if (_app != null)
            {
                _outbox.Writer.TryComplete();
                _sender.Wait(TimeSpan.FromSeconds(2));
                Socket[] sockets;
                lock (_sockets)
                {
                    sockets = _sockets.ToArray();
                }
                foreach (var socket in sockets)
                {
                    socket.CloseAsync().GetAwaiter().GetResult();
                }
                _app.StopAsync().GetAwaiter().GetResult();
                _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
                _app = null;
            }
        }

        // Sends a push event {event, timestamp, data} to every open main socket.
        public void Push(string eventName, string dataJson)
        {
            Enqueue(eventName, dataJson, TimeSpan.Zero);
        }

        // Events go out in order from one queue. Those a request raises wait EventDelay after its answer,
        // so that the client has taken the answer before the event.
        public static readonly TimeSpan EventDelay = TimeSpan.FromSeconds(0.3);

        private readonly Channel<KeyValuePair<DateTime, string>> _outbox = Channel.CreateUnbounded<KeyValuePair<DateTime, string>>();
        private Task _sender;

        private void Enqueue(string eventName, string dataJson, TimeSpan delay)
        {
            _outbox.Writer.TryWrite(new KeyValuePair<DateTime, string>(DateTime.UtcNow + delay, Envelope(eventName, dataJson)));
        }

        private static string Envelope(string eventName, string dataJson)
        {
            return "{\"event\":\"" + eventName + "\",\"timestamp\":" + Now + ",\"data\":" + dataJson + "}";
        }

        private Socket[] MainSockets()
        {
            lock (_sockets)
            {
                return _sockets.Where(s => s.IsMain).ToArray();
            }
        }

        private async Task SendLoopAsync()
        {
            await foreach (var item in _outbox.Reader.ReadAllAsync())
            {
                var wait = item.Key - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    await Task.Delay(wait);
                }
                foreach (var socket in MainSockets())
                {
                    await socket.SendAsync(item.Value);
                }
            }
        }

        private static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        // Events raised while answering a request (under _lock) go out after its answer.
        private List<KeyValuePair<string, string>> _pending;

        private void Queue(string eventName, string dataJson)
        {
            (_pending ?? (_pending = new List<KeyValuePair<string, string>>())).Add(new KeyValuePair<string, string>(eventName, dataJson));
        }

        // Events raised while answering a request that are sent before its answer is written (the client has their
        // change when the answer comes).
        private List<KeyValuePair<string, string>> _leading;

        internal void QueueBeforeAnswer(string eventName, string dataJson)
        {
            (_leading ?? (_leading = new List<KeyValuePair<string, string>>())).Add(new KeyValuePair<string, string>(eventName, dataJson));
        }

        private async Task SendBeforeAnswerAsync(List<KeyValuePair<string, string>> events)
        {
            foreach (var e in events ?? new List<KeyValuePair<string, string>>())
            {
                foreach (var socket in MainSockets())
                {
                    await socket.SendAsync(Envelope(e.Key, e.Value));
                }
            }
        }

        // The envelope for one request: {"success":true,"timestamp":..,"data":..} or {"success":false,"timestamp":0,"message":..}.
        private string Answer(string url, string jsonData, out List<KeyValuePair<string, string>> events, out List<KeyValuePair<string, string>> leading)
        {
            string body;
            string path = RequestPath(url);
            lock (_lock)
            {
                _pending = null;
                _leading = null;
                _handlers.RequestUrl = url;
                try
                {
                    Handler handler;
                    if (!_handlers.TryGet(path, out handler))
                    {
                        throw new ServerError("error.unknown_request");
                    }
                    var args = string.IsNullOrEmpty(jsonData) ? new JSONClass() : JSON.Parse(jsonData);
                    var data = handler(args);
                    body = "\"success\":true,\"timestamp\":" + Now + (data != null ? ",\"data\":" + data : string.Empty);
                }
                catch (Exception e)
                {
                    var message = e is ServerError ? e.Message : "error.server: " + e.Message;
                    body = "\"success\":false,\"timestamp\":0,\"message\":\"" + JsonHelpers.ToJsonString(message) + "\"";
                    _pending = null;
                    _leading = null;
                }
                events = _pending;
                leading = _leading;
                _pending = null;
                _leading = null;
            }
            return body;
        }

        // A change of the world made as its course would make it (no request), whose events go out as a request's do.
        private void ChangeWorld(Action change)
        {
            List<KeyValuePair<string, string>> events;
            lock (_lock)
            {
                _pending = null;
                change();
                events = _pending;
                _pending = null;
            }
            SendEvents(events);
        }

        private void SendEvents(List<KeyValuePair<string, string>> events)
        {
            foreach (var e in events ?? new List<KeyValuePair<string, string>>())
            {
                Enqueue(e.Key, e.Value, EventDelay);
            }
        }

        // "/api/game/realm/sync" -> "/game/realm/sync"
        private static string RequestPath(string path)
        {
            foreach (var prefix in new[] { "/main/", "/game/", "/web/" })
            {
                int i = path.IndexOf(prefix, StringComparison.Ordinal);
                if (i >= 0)
                {
                    return path.Substring(i).TrimEnd('/');
                }
            }
            return path;
        }

        private async Task HandleAsync(HttpContext context)
        {
            var request = context.Request;
            var path = request.Path.Value ?? string.Empty;
            if (context.WebSockets.IsWebSocketRequest)
            {
                await RunSocketAsync(context);
            }
            else if (HttpMethods.IsGet(request.Method) && path.EndsWith("/assets.json", StringComparison.Ordinal))
            {
                var hash = "00000000000000000000000000000001";
                await WriteAsync(context, "application/json", "{\"assetbundles\":[{\"assetBundle\":\"" + BundleName + "\",\"hash\":\"" + hash + "\",\"crc\":0}]}");
            }
            else if (HttpMethods.IsGet(request.Method) && path.EndsWith("/assetbundles/" + BundleName, StringComparison.Ordinal))
            {
                context.Response.ContentType = "application/octet-stream";
                await context.Response.Body.WriteAsync(Encoding.ASCII.GetBytes("GarrolorStandInBundle"));
            }
            else if (HttpMethods.IsPost(request.Method))
            {
                string jsonData = null;
                if (request.HasFormContentType)
                {
                    var form = await request.ReadFormAsync();
                    jsonData = form["jsonData"];
                }
                List<KeyValuePair<string, string>> events, leading;
                var body = Answer(path, jsonData, out events, out leading);
                await SendBeforeAnswerAsync(leading);
                await WriteAsync(context, "application/json", "{" + body + "}");
                await context.Response.CompleteAsync();
                SendEvents(events);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private static Task WriteAsync(HttpContext context, string contentType, string text)
        {
            context.Response.ContentType = contentType + "; charset=utf-8";
            return context.Response.WriteAsync(text);
        }

        // A socket request {"url":..,"requestId":7,"token":..,"jsonData":{..}} is answered with
        // {"requestId":7,"success":..,"timestamp":..,"data":..}; the chat requests come this way.
        private async Task RunSocketAsync(HttpContext context)
        {
            var socket = new Socket(await context.WebSockets.AcceptWebSocketAsync(), context.Connection.LocalPort == Port);
            lock (_sockets)
            {
                _sockets.Add(socket);
            }
            try
            {
                string text;
                while ((text = await socket.ReceiveAsync()) != null)
                {
                    var frame = JSON.Parse(text);
                    int requestId = JsonHelpers.DeserializeInt(frame["requestId"]);
                    var jsonData = frame["jsonData"];
                    List<KeyValuePair<string, string>> events, leading;
                    var body = Answer(JsonHelpers.DeserializeString(frame["url"], string.Empty), jsonData != null ? jsonData.ToString() : null, out events, out leading);
                    await SendBeforeAnswerAsync(leading);
                    await socket.SendAsync("{\"requestId\":" + requestId + "," + body + "}");
                    SendEvents(events);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (_sockets)
                {
                    _sockets.Remove(socket);
                }
                await socket.CloseAsync();
            }
        }

        private sealed class Socket
        {
            private readonly WebSocket _ws;
            private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

            public Socket(WebSocket ws, bool isMain)
            {
                _ws = ws;
                IsMain = isMain;
            }

            public bool IsMain { get; }

            public async Task SendAsync(string text)
            {
                await _sendLock.WaitAsync();
                try
                {
                    if (_ws.State == WebSocketState.Open)
                    {
                        await _ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    _sendLock.Release();
                }
            }

            // The next text message, or null when the socket closes.
            public async Task<string> ReceiveAsync()
            {
                var buffer = new byte[8192];
                using (var message = new MemoryStream())
                {
                    while (true)
                    {
                        var result = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            return null;
                        }
                        message.Write(buffer, 0, result.Count);
                        if (result.EndOfMessage)
                        {
                            if (result.MessageType == WebSocketMessageType.Text)
                            {
                                return Encoding.UTF8.GetString(message.ToArray());
                            }
                            message.SetLength(0);
                        }
                    }
                }
            }

            public async Task CloseAsync()
            {
                try
                {
                    if (_ws.State == WebSocketState.Open || _ws.State == WebSocketState.CloseReceived)
                    {
                        await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
