namespace Garrolor.Game
{
	// A product of the platform's store, as the store screen and the purchase manager read it.
	public interface IStoreItem
	{
		string ProductId { get; }
		/// <summary>
		/// The game's own id for the product, apart from the platform's ProductId string.
		/// </summary>
		StoreItemId PurchaseItem { get; }
		StoreItemTagId Tag { get; }
		int ResourceAmount { get; }
		int BonusAmount { get; }
		int TotalAmount { get; }

		// The platform store's price, set once its products are loaded.
		decimal Price { get; set; }
		string PriceTag { get; set; }
	}
}
