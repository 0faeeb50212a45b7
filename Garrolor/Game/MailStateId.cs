namespace Garrolor.Game
{
	// What the letter dialog shows: a letter to read or one to write.
	public enum MailStateId
	{
		/// <summary>
		/// Read is 0, the default of a new field.
		/// </summary>
		Read,
		Write,
	}
}
