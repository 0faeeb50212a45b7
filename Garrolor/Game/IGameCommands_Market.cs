/*
 * Market commands, each returning a handle to wait on.
 */
#region Using Directives

using UnityEngine;

using PrineFen.Foundation;


#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Command allowing market interaction
    /// </summary>
    public interface IGameCommands_Market
    {
        IAsyncWaitHandle UseMarketOffer(MarketOffer marketOffer);
        /// <summary>
        /// Offers value units of myResource in exchange for targetResource.
        /// </summary>
        IAsyncWaitHandle MakeTradeOffer(ResourceTypeId myResource, int value, ResourceTypeId targetResource);
        IAsyncWaitHandle ResetOffers();
        IAsyncWaitHandle Sync();
    }
}
