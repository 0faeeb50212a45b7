/*
 * Internal worker store purchases and sale toggles, each returning a waitable handle.
 */
#region Using Directives

using PrineFen.Foundation;

#endregion

namespace Garrolor.Game
{
    public interface IGameCommands_InternalWorkerStore
    {
        IAsyncWaitHandle BuyWorkerInternalStoreItem(string itemId);
        IAsyncWaitHandle DisableSaleForInternalStore(string saleType);
        IAsyncWaitHandle Sync();
    }
}
