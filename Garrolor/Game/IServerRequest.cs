/*
 * Adds transport error text and a response timestamp to the async-operation, wait-handle and
 * naming contracts.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    public interface IServerRequest : IAsyncOperation, IAsyncWaitHandle, INamedContext
    {
        string TransportStatusText { get; }

        long Timestamp { get; }
    }
}
