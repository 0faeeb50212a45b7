namespace Garrolor.Game
{
	// The mailbox's tabs, by index: battle results; the player's own mail (offers, messages, stopped routes).
	public enum MailboxTabId
	{
		/// <summary>
		/// Zero is the tab that MapBaseState.OpenMailbox opens when no tab is given.
		/// </summary>
		Battles = 0,
		Personal = 1,
	}
}
