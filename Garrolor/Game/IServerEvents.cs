/*
 * Events raised by the server: a world finished, a disconnect, and a bonus chest collected.
 */
#region Using Directives

using System;

#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IServerEvents
    {
        event EventHandler<WorldFinishedEventArgs> WorldFinishedReceived;
        event EventHandler<DisconnectFromServerEventArgs> DisconnectReceived;
        event EventHandler<BonusChestCollectedEventArgs> BonusChestCollected;
    }
}
