/*
 * UnixNow reads the current UTC clock, and GetDateTime turns seconds back into the device's local
 * time.
 */
using System;

namespace Garrolor.Game
{
	// The server's times are unix seconds.
	public static class DateTimeHelpers
	{
		public static long UnixNow
		{
			get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
		}

		public static DateTime GetDateTime(long unixTime)
		{
			return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
		}
	}
}
