/*
 * Syncs contacts and refreshes their chat online status.
 */
#region Using Directives


#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameCommands_Contacts
    {
        void Sync();

        void UpdateChatOnlineStatus();
    }
}
