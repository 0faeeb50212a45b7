/*
 * Event arguments carrying the user info that an event refers to.
 */
using System;

namespace Garrolor.Game
{
	public class UserEventArgs : EventArgs
	{
		public IUserInfo User { get; }

		internal UserEventArgs(IUserInfo userInfo)
		{
			User = userInfo;
		}
	}
}
