// Plain stand-in for the websocket-sharp library (not its code): a small RFC 6455 client over a
// TcpClient (in TLS for wss://) with the members the game calls. Unlike System.Net.WebSockets it shows the server's
// pings, which the game's idle timeout counts. Events are raised on a background thread.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    /// <summary>
    /// Imitates the websocket-sharp client. ConnectAsync runs the TCP or TLS connect and the
    /// opening handshake on a pool thread, then starts a reader thread. The reader answers pings
    /// and close frames itself and raises OnMessage once a message's final fragment arrives. Send
    /// masks each outgoing frame and writes it under one lock, so frames from the reader thread and
    /// the caller's thread don't interleave. Shutdown marks the socket Closed from any path and
    /// raises OnClose at most once.
    /// </summary>
    public enum WebSocketState : ushort
    {
        Connecting,
        Open,
        Closing,
        Closed
    }

    public enum CloseStatusCode : ushort
    {
        Normal = 1000,
        Away = 1001,
        ProtocolError = 1002,
        NoStatus = 1005,
        Abnormal = 1006
    }

    // Frame opcodes, named as the game names them.
    public enum Opcode : byte
    {
        Cont = 0x0,
        TEXT = 0x1,
        Binary = 0x2,
        Close = 0x8,
        Ping = 0x9,
        Pong = 0xA
    }

    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public class Logger
    {
        public LogLevel Level { get; set; } = LogLevel.Error;
    }

    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(Opcode type, byte[] rawData)
        {
            Type = type;
            RawData = rawData;
        }

        public Opcode Type { get; private set; }
        public byte[] RawData { get; private set; }
        public string Data { get { return Encoding.UTF8.GetString(RawData); } }
    }

    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public ushort Code { get; private set; }
        public string Reason { get; private set; }
        public bool WasClean { get { return Code != (ushort)CloseStatusCode.Abnormal; } }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class WebSocket : IDisposable
    {
        private readonly Uri _uri;
        private readonly object _sendLock = new object();
        private TcpClient _client;
        private Stream _stream;
        private int _closeRaised;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
            ReadyState = WebSocketState.Connecting;
        }

        public event EventHandler OnOpen;
        public event EventHandler<CloseEventArgs> OnClose;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<MessageEventArgs> OnMessage;

        public Logger Log { get; } = new Logger();
        public bool EmitOnPing { get; set; }
        public WebSocketState ReadyState { get; private set; }
        public bool IsAlive { get { return ReadyState == WebSocketState.Open; } }

        public void ConnectAsync()
        {
            ReadyState = WebSocketState.Connecting;
            Task.Run(Connect);
        }

        /// <summary>
        /// The real library's SendAsync sends on a background thread and calls completed from
        /// there. This stub sends on the caller's thread and calls completed before returning.
        /// </summary>
        public void SendAsync(string data, Action<bool> completed)
        {
            bool sent = Send(Opcode.TEXT, Encoding.UTF8.GetBytes(data));
            if (completed != null)
            {
                completed(sent);
            }
        }

        public bool Ping()
        {
            return Send(Opcode.Ping, new byte[0]);
        }

        public void Close(CloseStatusCode code)
        {
            if (ReadyState == WebSocketState.Open)
            {
                ReadyState = WebSocketState.Closing;
                var payload = new byte[] { (byte)((ushort)code >> 8), (byte)((ushort)code & 0xFF) };
                Send(Opcode.Close, payload, true);
            }
            Shutdown((ushort)code, string.Empty);
        }

        public void CloseAsync(CloseStatusCode code)
        {
            Task.Run(() => Close(code));
        }

        void IDisposable.Dispose()
        {
            Close(CloseStatusCode.Away);
        }

        private void Connect()
        {
            try
            {
                _client = new TcpClient();
                _client.Connect(_uri.Host, _uri.Port);
                _stream = _client.GetStream();
                if (_uri.Scheme == "wss")
                {
                    var tls = new SslStream(_stream);
                    tls.AuthenticateAsClient(_uri.Host);
                    _stream = tls;
                }

                string key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
                string request = "GET " + _uri.PathAndQuery + " HTTP/1.1\r\nHost: " + _uri.Authority +
                    "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: " + key +
                    "\r\nSec-WebSocket-Version: 13\r\n\r\n";
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                _stream.Write(bytes, 0, bytes.Length);

                string response = ReadHeaders();
                string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                if (!response.StartsWith("HTTP/1.1 101") || response.IndexOf(accept, StringComparison.Ordinal) < 0)
                {
                    throw new IOException("Handshake refused: " + response.Split('\r')[0]);
                }
            }
            catch (Exception e)
            {
                Raise(OnError, new ErrorEventArgs(e.Message, e));
                Shutdown((ushort)CloseStatusCode.Abnormal, e.Message);
                return;
            }

            ReadyState = WebSocketState.Open;
            Raise(OnOpen, EventArgs.Empty);
            new Thread(Receive) { IsBackground = true, Name = "WebSocket " + _uri.Authority }.Start();
        }

        private string ReadHeaders()
        {
            var text = new StringBuilder();
            while (!text.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = _stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("Connection closed during the handshake");
                }
                text.Append((char)b);
            }
            return text.ToString();
        }

        private void Receive()
        {
            var message = new MemoryStream();
            Opcode messageType = Opcode.TEXT;
            try
            {
                while (true)
                {
                    byte[] head = ReadExactly(2);
                    bool fin = (head[0] & 0x80) != 0;
                    var opcode = (Opcode)(head[0] & 0x0F);
                    long length = head[1] & 0x7F;
                    if (length == 126)
                    {
                        byte[] ext = ReadExactly(2);
                        length = (ext[0] << 8) | ext[1];
                    }
                    else if (length == 127)
                    {
                        byte[] ext = ReadExactly(8);
                        length = 0;
                        foreach (byte b in ext)
                        {
                            length = (length << 8) | b;
                        }
                    }
                    byte[] mask = (head[1] & 0x80) != 0 ? ReadExactly(4) : null;
                    byte[] payload = ReadExactly((int)length);
                    if (mask != null)
                    {
                        for (int i = 0; i < payload.Length; i++)
                        {
                            payload[i] ^= mask[i % 4];
                        }
                    }

                    if (opcode == Opcode.Close)
                    {
                        ushort code = payload.Length >= 2 ? (ushort)((payload[0] << 8) | payload[1]) : (ushort)CloseStatusCode.NoStatus;
                        string reason = payload.Length > 2 ? Encoding.UTF8.GetString(payload, 2, payload.Length - 2) : string.Empty;
                        if (ReadyState == WebSocketState.Open)
                        {
                            ReadyState = WebSocketState.Closing;
                            Send(Opcode.Close, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0], true);
                        }
                        Shutdown(code, reason);
                        return;
                    }
                    if (opcode == Opcode.Ping)
                    {
                        Send(Opcode.Pong, payload);
                        if (EmitOnPing)
                        {
                            Raise(OnMessage, new MessageEventArgs(Opcode.Ping, payload));
                        }
                        continue;
                    }
                    if (opcode == Opcode.Pong)
                    {
                        continue;
                    }
                    if (opcode != Opcode.Cont)
                    {
                        messageType = opcode;
                        message.SetLength(0);
                    }
                    message.Write(payload, 0, payload.Length);
                    if (fin)
                    {
                        Raise(OnMessage, new MessageEventArgs(messageType, message.ToArray()));
                    }
                }
            }
            catch (Exception e)
            {
                if (ReadyState == WebSocketState.Open)
                {
                    Raise(OnError, new ErrorEventArgs(e.Message, e));
                }
                Shutdown((ushort)CloseStatusCode.Abnormal, e.Message);
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            _stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        // A client frame: always masked.
        private bool Send(Opcode opcode, byte[] payload, bool closing = false)
        {
            if (ReadyState != WebSocketState.Open && !(closing && ReadyState == WebSocketState.Closing))
            {
                Raise(OnError, new ErrorEventArgs("The current state of the connection is not Open.", null));
                return false;
            }
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | (byte)opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)(0x80 | payload.Length));
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.WriteByte(0x80 | 126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(0x80 | 127);
                for (int shift = 56; shift >= 0; shift -= 8)
                {
                    frame.WriteByte((byte)((long)payload.Length >> shift));
                }
            }
            byte[] mask = RandomNumberGenerator.GetBytes(4);
            frame.Write(mask, 0, 4);
            for (int i = 0; i < payload.Length; i++)
            {
                frame.WriteByte((byte)(payload[i] ^ mask[i % 4]));
            }
            try
            {
                lock (_sendLock)
                {
                    frame.WriteTo(_stream);
                }
                return true;
            }
            catch (Exception e)
            {
                Raise(OnError, new ErrorEventArgs(e.Message, e));
                return false;
            }
        }

        private void Shutdown(ushort code, string reason)
        {
            ReadyState = WebSocketState.Closed;
            if (_client != null)
            {
                _client.Close();
            }
            if (Interlocked.Exchange(ref _closeRaised, 1) == 0)
            {
                Raise(OnClose, new CloseEventArgs(code, reason));
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void Raise(EventHandler handler, EventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    // The library's string helpers that the game calls.
    public static class Ext
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
