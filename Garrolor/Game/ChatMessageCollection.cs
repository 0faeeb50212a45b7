using System;
using System.Collections;
using System.Collections.Generic;

namespace Garrolor.Game
{
	public interface IChatMessage : ITextMessage
	{
		int RecipientUserId { get; }
	}

	// The world chat messages received in this session.
	public sealed class ChatMessageCollection : IEnumerable<IChatMessage>
	{
		private sealed class ChatMessage : IChatMessage
		{
			public int SenderUserId { get; set; }
			public int RecipientUserId { get; set; }
			public long CreateTimestamp { get; set; }
			public DateTime ReceiveTime { get; set; }
			public string Text { get; set; }
			public bool IsNew { get; set; }
		}

		private readonly List<IChatMessage> _messages = new List<IChatMessage>();

		public event EventHandler<MessageEventArgs> MessageAdded;

		public int Count { get { return _messages.Count; } }

		public void AddMessage(int senderUserId, int recipientUserId, long timestamp, string text, DateTime receiveTime, IUserInfo sender)
		{
			var message = new ChatMessage
			{
				SenderUserId = senderUserId,
				RecipientUserId = recipientUserId,
				CreateTimestamp = timestamp,
				ReceiveTime = receiveTime,
				Text = text,
				IsNew = true,
			};
			_messages.Add(message);
			MessageAdded?.Invoke(this, new MessageEventArgs(message));
		}

		/// <summary>
		/// Enumerating while AddMessage runs, for example from a MessageAdded handler, makes the
		/// list enumerator throw.
		/// </summary>
		public IEnumerator<IChatMessage> GetEnumerator()
		{
			return _messages.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
