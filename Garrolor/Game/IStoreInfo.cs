using System.Collections.Generic;

namespace Garrolor.Game
{
	// The products of the platform's store.
	public interface IStoreInfo : IEnumerable<IStoreItem>
	{
		int Count { get; }

		/// <summary>
		/// Looks a product up by the platform store's product id.
		/// </summary>
		IStoreItem this[string productId] { get; }
	}
}
