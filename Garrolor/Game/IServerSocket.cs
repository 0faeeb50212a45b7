/*
 * A disposable socket with its URL and connection state; the async flag on Close defaults to true.
 */
namespace Garrolor.Game
{
    using System;
    public interface IServerSocket : IDisposable
    {
        string Url { get; }
        bool IsConnected { get; }
        void Close(bool async = true);
    }
}
