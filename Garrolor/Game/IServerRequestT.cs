/*
 * A server request that is also an async operation yielding a T.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    public interface IServerRequest<T> : IServerRequest, IAsyncOperation<T>
    {
    }
}
