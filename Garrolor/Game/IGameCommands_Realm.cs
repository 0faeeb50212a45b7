/*
 * Realm commands: upgrading, cancelling an upgrade, and creating a realm from a unit group.
 */
#region Using Directives


#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Command allowing realm management
    /// </summary>
    public interface IGameCommands_Realm
    {
        void          Upgrade(TileInfo tile, RealmUpgradeId upgradeId, int targetLevel);
        void          CancelUpgrade(TileInfo tile, RealmUpgrade task);
        /// <summary>
        /// The only realm command that returns a waitable handle.
        /// </summary>
        PrineFen.Foundation.IAsyncWaitHandle CreateRealm(UnitGroup tile);
    }
}
