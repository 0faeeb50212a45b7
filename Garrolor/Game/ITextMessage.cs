using System;

namespace Garrolor.Game
{
	// A message's text and who sent it when; the chat's messages are such.
	public interface ITextMessage
	{
		int SenderUserId { get; }
		/// <summary>
		/// Creation time as a long timestamp; ReceiveTime is a DateTime instead.
		/// </summary>
		long CreateTimestamp { get; }
		DateTime ReceiveTime { get; }
		string Text { get; }

		// Received and not read yet.
		bool IsNew { get; }
	}
}
