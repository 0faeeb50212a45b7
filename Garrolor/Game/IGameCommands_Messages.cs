/*
 * Message and chat commands: sending, removing or cancelling messages, muting users and syncing.
 */
#region Using Directives

using UnityEngine;

using PrineFen.Foundation;


#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameCommands_Messages
    {
        void SendMessage(int userId, string subject, string text);
        void RemoveMessage(ITextNotification message);
        /// <summary>
        /// Bulk removal by message id, alongside the single-message overload above.
        /// </summary>
        void RemoveMessages(int[] messageIds);
        void CancelMessage(ITextNotification message);
        void Sync();
        void SendChatMessage(int recipientId, string messag);
        void SetMuteFlag(int userId, bool value);
    }
}
