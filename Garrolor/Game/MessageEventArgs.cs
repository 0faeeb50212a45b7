/*
 * Event arguments carrying a single chat message, set once at construction.
 */
using System;

namespace Garrolor.Game
{
	public class MessageEventArgs : EventArgs
	{
		public IChatMessage Message { get; }

		public MessageEventArgs(IChatMessage message)
		{
			Message = message;
		}
	}
}
