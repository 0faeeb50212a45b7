using System.Collections.Generic;

namespace Garrolor.Game
{
	// The extra builders sold for hexanite.
	public interface IInternalWorkerStoreInfo : IEnumerable<IInternalWorkerStoreItem>
	{
		/// <summary>
		/// Tells whether any builder is bought; GetPurchasedWorkerId says which one.
		/// </summary>
		bool ContainsPurchasedWorker();

		// Null when none is bought.
		string GetPurchasedWorkerId();
	}
}
