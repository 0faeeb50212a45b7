/*
 * Holds the immutable data for one chat row: message, sender, recipient, tab and an optional
 * warning. Comparer gives the sort order for these rows.
 */
using System;
using JetBrains.Annotations;

namespace Garrolor.Game {
    public class ChatElementData {
        public readonly IUserInfo Sender;
        public readonly IUserInfo Recipient;
        [CanBeNull] public readonly ITextMessage Message;
        public readonly ChatTab ChatTab;
        public readonly string WarningMessage;

        public ChatElementData(ITextMessage message, IUserInfo sender, IUserInfo recipient, ChatTab chatTab, 
                string warningMessage = null) {
            Message = message;
            Sender = sender;
            Recipient = recipient;
            WarningMessage = warningMessage;
            ChatTab = chatTab;
        }

        /// <summary>
        /// Rows without a message sort before rows with one. Two messages compare by the sign of
        /// the difference in creation timestamps, giving ascending creation order. Two message-less
        /// rows compare their sender names ordinally, which reads Sender on both.
        /// </summary>
        public static int Comparer(ChatElementData a, ChatElementData b) {
            if (a.Message != null) {
                return b.Message != null ? Math.Sign(a.Message.CreateTimestamp - b.Message.CreateTimestamp) : 1;
            }

            return b.Message == null ? string.CompareOrdinal(a.Sender.Name, b.Sender.Name) : -1;
        }
    }
}
