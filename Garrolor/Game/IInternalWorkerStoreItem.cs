namespace Garrolor.Game
{
	// An extra builder sold for hexanite.
	public interface IInternalWorkerStoreItem
	{
		/// <summary>
		/// The string identifier of this builder offer.
		/// </summary>
		string Id { get; }

		// Seconds left while the bought builder works.
		int Timeout { get; }
	}
}
